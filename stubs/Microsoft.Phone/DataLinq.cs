// Stand-in for the phone's LINQ to SQL on SQL CE (System.Data.Linq), which cannot be had here.
// "Data Source=isostore:/NAME" is the file NAME in the app's isolated store, one line a row with
// its [Column] values; queries run with LINQ to Objects over the rows read from the file.
using System.Collections;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;

namespace System.Data.Linq
{
    public class DataContext : IDisposable
    {
        const string IsoStore = "isostore:/";
        internal readonly string FileName;
        readonly List<ITable> tables = new List<ITable>();

        /// <summary>
        /// Fills the context's Table&lt;T&gt; fields.
        /// </summary>
        public DataContext(string connectionString)
        {
            // Only the part after isostore:/ is used; any other connection settings are ignored.
            FileName = connectionString.Substring(connectionString.IndexOf(IsoStore) + IsoStore.Length);
            foreach (FieldInfo field in GetType().GetFields())
            {
                if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(Table<>))
                {
                    ITable table = (ITable)Activator.CreateInstance(field.FieldType, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this }, null);
                    tables.Add(table);
                    field.SetValue(this, table);
                }
            }
        }

        internal static IsolatedStorageFile Store
        {
            get { return IsolatedStorageFile.GetUserStoreForApplication(); }
        }

        public bool DatabaseExists()
        {
            return Store.FileExists(FileName);
        }

        public void CreateDatabase()
        {
            Store.CreateFile(FileName).Dispose();
        }

        public void DeleteDatabase()
        {
            Store.DeleteFile(FileName);
        }

        /// <summary>
        /// Writes the rows queued by InsertOnSubmit.
        /// </summary>
        public void SubmitChanges()
        {
            // Only inserts are written here: changes made to rows read by a query are never saved,
            // and a duplicate primary key raises no DuplicateKeyException.
            using (StreamWriter writer = new StreamWriter(Store.OpenFile(FileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
            {
                foreach (ITable table in tables)
                    table.Submit(writer);
            }
        }

        public void Dispose()
        {
        }
    }

    internal interface ITable
    {
        void Submit(TextWriter writer);
    }

    public sealed class Table<T> : IQueryable<T>, ITable where T : class
    {
        static readonly PropertyInfo[] Columns = typeof(T).GetProperties().Where(p => p.IsDefined(typeof(ColumnAttribute))).ToArray();
        readonly DataContext context;
        readonly List<T> pending = new List<T>();

        internal Table(DataContext context)
        {
            this.context = context;
        }

        public void InsertOnSubmit(T entity)
        {
            pending.Add(entity);
        }

        void ITable.Submit(TextWriter writer)
        {
            foreach (T row in pending)
                writer.WriteLine(typeof(T).Name + "\t" + JsonSerializer.Serialize(Columns.Select(c => c.GetValue(row)).ToArray()));
            pending.Clear();
        }

        IEnumerable<T> Rows()
        {
            string prefix = typeof(T).Name + "\t";
            if (!DataContext.Store.FileExists(context.FileName))
                yield break;
            using (StreamReader reader = new StreamReader(DataContext.Store.OpenFile(context.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (!line.StartsWith(prefix))
                        continue;
                    JsonElement[] values = JsonSerializer.Deserialize<JsonElement[]>(line.Substring(prefix.Length));
                    // Each query builds new objects from the file, so the same row read twice
                    // gives two instances, where LINQ to SQL returns one cached object per primary
                    // key.
                    T row = Activator.CreateInstance<T>();
                    for (int i = 0; i < Columns.Length; i++)
                        Columns[i].SetValue(row, values[i].Deserialize(Columns[i].PropertyType));
                    yield return row;
                }
            }
        }

        /// <summary>
        /// LINQ to Objects over the rows, read from the file each time a query runs.
        /// </summary>
        IQueryable<T> Query
        {
            get { return new EnumerableQuery<T>(Rows()); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Rows().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public Type ElementType
        {
            get { return typeof(T); }
        }

        public Expression Expression
        {
            get { return Query.Expression; }
        }

        public IQueryProvider Provider
        {
            get { return Query.Provider; }
        }
    }
}

namespace System.Data.Linq.Mapping
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ColumnAttribute : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool CanBeNull { get; set; }
    }
}
