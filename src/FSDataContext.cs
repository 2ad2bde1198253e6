/*
 * LINQ to SQL context over a database file in isolated storage; its two file names let the view
 * model put the backup copy back after an interrupted scan.
 */
namespace StorageAnalyzer
{
    using System.Data.Linq;
    using System.Windows;

    public class FSDataContext : DataContext
    {
        public Table<FSItem> Items;

        public FSDataContext(string connectionString)
            : base(connectionString) 
        {
        }


        public static string DBConnectionString 
            = "Data Source=isostore:/FileSystemStore.sdf";
        public static string DBFileName = "FileSystemStore.sdf";
        public static string BackDBFileName = "FileSystemStore.bak";
    }
}
