/*
 * Builds a storage breakdown from a file-system database and exposes it as a bindable list.
 * Construction starts a BackgroundWorker that opens an FSDataContext, queries folder sizes and
 * disposes the context. The worker never touches Items directly: it posts each addition and each
 * PropertyChanged raise to the UI dispatcher, so entries appear in the order they were posted. The
 * entries are video, music and pictures (when found), then Applications, then Other, and finally
 * one child per installed application under Applications.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Linq;
using System.Linq;
using System.Windows;
using System.Linq.Expressions;
using WP7RootToolsSDK;

namespace StorageAnalyzer
{
    public class CategoryViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Created and started in the constructor; the work begins as soon as the view model
        /// exists.
        /// </summary>
        private BackgroundWorker CategoryViewBW;
        public CategoryViewModel()
        {

            if (CategoryViewBW == null)
                CategoryViewBW = new BackgroundWorker();
            if (!CategoryViewBW.IsBusy)
            {
                CategoryViewBW.DoWork += new DoWorkEventHandler(CategoryViewBW_DoWork);
                CategoryViewBW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CategoryViewBW_RunWorkerCompleted);
            }
            CategoryViewBW.RunWorkerAsync();
        }
        
        void CategoryViewBW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                Helper.ErrorMessage(e.Error.Message);
            IsAnalyzing = false;
        }

        void CategoryViewBW_DoWork(object sender, DoWorkEventArgs e)
        {
            IsAnalyzing = true;
            // The context lives only for this run, so every query in the load methods must be
            // enumerated before Dispose. The dispatched lambdas capture only finished StorageItem
            // objects and numbers, never the context.
            this._fsDB = new FSDataContext(FSDataContext.DBConnectionString);
            try
            {
                LoadCategoryItemsFromDatabase();
            }
            finally { this._fsDB.Dispose(); }
        }

        private bool _IsAnalyzing;

        /// <summary>
        /// The setter raises PropertyChanged only on a real change, and does so through the
        /// dispatcher because the worker thread sets it.
        /// </summary>
        public bool IsAnalyzing
        {
            get
            {
                return _IsAnalyzing;
            }
            set
            {
                if (value != _IsAnalyzing)
                {
                    _IsAnalyzing = value;
                    DelegateNotifyPropertyChanged("IsAnalyzing");
                }
            }
        }

        /// <summary>
        /// Does the same load as the worker, but synchronously on the calling thread.
        /// </summary>
        private void Init()
        {
            this._fsDB = new FSDataContext(FSDataContext.DBConnectionString);
            try
            {
                LoadCategoryItemsFromDatabase();
            }
            finally { this._fsDB.Dispose(); }
        }

        /// <summary>
        /// Shared by the load methods and valid only between its creation and Dispose.
        /// </summary>
        private FSDataContext _fsDB;

        /// <summary>
        /// Null until the load creates the collection. The empty-name notifications tell bindings
        /// to re-read every property, which lets them pick up the new collection.
        /// </summary>
        public ObservableCollection<StorageItem> Items
        {
            get { return this._items; }
        }

        private ObservableCollection<StorageItem> _items;

        void LoadCategoryItemsFromDatabase()
        {
            IsAnalyzing = true;
            this._items = new ObservableCollection<StorageItem>();         
            // The item with ID 1 is taken as the root. First throws if there is none, and the
            // root's size is the starting total for Other.
            var rootFolder = _fsDB.Items.Where(fsItem => fsItem.ID == 1).First();
            long otherSize = rootFolder.Size;
            var documentsFolders = from root in this._fsDB.Items.Where(fsItem => fsItem.ID == 1)
                                   join folder in this._fsDB.Items on root.ID equals folder.ParentID
                                   where folder.Name == "My Documents"
                                   select folder;
            var zuneFolders = from documentsFolder in documentsFolders
                              join folder in this._fsDB.Items on documentsFolder.ID equals folder.ParentID
                              where folder.Name == "Zune"
                              select folder;
            var contentFolders = from zuneFolder in zuneFolders
                                 join folder in this._fsDB.Items on zuneFolder.ID equals folder.ParentID
                                 where folder.Name == "Content"
                                 select folder;
            // Takes every child of Content without a name filter. Only the three names tested
            // below become items and any others are ignored; if a name repeats, the last match
            // wins.
            var mediaFolders = from contentFolder in contentFolders
                               join folder in this._fsDB.Items on contentFolder.ID equals folder.ParentID
                               select folder;
            StorageItem videoItem = null;
            StorageItem audioItem = null;
            StorageItem pictureItem = null;
            foreach (var mediaFolder in mediaFolders)
            {
                if (mediaFolder.Name == "0200")
                {
                    videoItem = new StorageItem()
                    {
                        Name = "视频",
                        Size = mediaFolder.Size
                    };
                }
                else if (mediaFolder.Name == "0100")
                {
                    audioItem = new StorageItem()
                    {
                        Name = "音乐",
                        Size = mediaFolder.Size
                    };
                }
                else if (mediaFolder.Name == "0300")
                {
                    pictureItem = new StorageItem()
                    {
                        Name = "图片",
                        Size = mediaFolder.Size
                    };
                }
            }
            // Each media folder that was found is subtracted from "other"; a missing one is left
            // out of the list.
            if (videoItem != null)
                otherSize -= videoItem.Size;
            // Worked example: a root of 1000, media of 200, 100 and 50, and Applications of 300
            // leave Other at 350.
            if (audioItem != null)
                otherSize -= audioItem.Size;
            if (pictureItem != null)
                otherSize -= pictureItem.Size;
            // These additions are queued and run later on the UI thread, so they reach Items after
            // the collection is assigned above.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (videoItem != null)
                        this._items.Add(videoItem);
                    if (audioItem != null)
                        this._items.Add(audioItem);
                    if (pictureItem != null)
                        this._items.Add(pictureItem);
                    NotifyPropertyChanged(string.Empty);
                });
            // Single throws if the root has zero or several children named Applications, which
            // ends the load through e.Error.
            var applicationsFolder = this._fsDB.Items.Where(x => x.ParentID == rootFolder.ID && x.Name == "Applications").Single();
            StorageItem applicationsItem = new StorageItem()
            {
                Name = "Application",
                Size = applicationsFolder.Size,
                Children = new ObservableCollection<StorageItem>()
            };
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    this._items.Add(applicationsItem);
                    NotifyPropertyChanged(string.Empty);
                });

            otherSize -= applicationsFolder.Size;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                StorageItem otherItem = new StorageItem()
                {
                    Name = "Other",
                    Size = otherSize
                };
                this._items.Add(otherItem);
                NotifyPropertyChanged(string.Empty);
            });
            LoadApplicationItemsFromDatabase(ref applicationsItem, applicationsFolder);
        }


        /// <summary>
        /// Lists each application found under both Install and Data, with the two sizes added
        /// together. The result is posted as children of the Applications item.
        /// </summary>
        void LoadApplicationItemsFromDatabase(ref StorageItem applicationsItem, FSItem ApplicationsFolder)
        {
            FSItem installFolder = this._fsDB.Items.Single(x => x.ParentID == ApplicationsFolder.ID && x.Name == "Install");
            FSItem dataFolder = this._fsDB.Items.Single(x => x.ParentID == ApplicationsFolder.ID && x.Name == "Data");

            var installItems = this._fsDB.Items.Where(fsItem => fsItem.ParentID == installFolder.ID);
            var dataItems = this._fsDB.Items.Where(fsItem => fsItem.ParentID == dataFolder.ID);
            // The inner join on Name keeps only names present in both folders. The results come
            // sorted by combined size, largest first, and the posts keep that order.
            var applications = from installItem in installItems
                               join dataItem in dataItems on installItem.Name equals dataItem.Name
                               orderby installItem.Size + dataItem.Size descending
                               select new
                               {
                                   Name = installItem.Name,
                                   installSize = installItem.Size,
                                   dataSize = dataItem.Size
                               };
            foreach (var app in applications)
            {
                try
                {
                    // The Guid constructor throws on a name that is not a GUID. The empty catch
                    // below then skips that entry, as it does for any failure in
                    // GetApplicationName.
                    Guid appID = new Guid(app.Name);
                    string appName = WP7RootToolsSDK.Applications.GetApplicationName(appID);
                    StorageItem appItem = new StorageItem()
                    {
                        ParentItem = applicationsItem,
                        Name = appName,
                        Size = app.installSize + app.dataSize,
                        Children = new ObservableCollection<StorageItem>()
                    };
                    StorageItem installItem = new StorageItem()
                    {
                        ParentItem = appItem,
                        Name = "Install",
                        Size = app.installSize
                    };
                    StorageItem dataItem = new StorageItem()
                    {
                        ParentItem = appItem,
                        Name = "Data",
                        Size = app.dataSize
                    };
                    appItem.Children.Add(installItem);
                    appItem.Children.Add(dataItem);
                    // The Application item is already on the UI thread, so its children are added
                    // there.
                    Deployment.Current.Dispatcher.BeginInvoke(() => appItem.ParentItem.Children.Add(appItem));
                }
                catch (Exception)
                { }
            }
            // Posted after all the child additions, so it runs once they have been applied.
            DelegateNotifyPropertyChanged(string.Empty);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Lets the worker thread raise PropertyChanged, because it queues the raise onto the UI
        /// dispatcher instead of firing it on the calling thread.
        /// </summary>
        private void DelegateNotifyPropertyChanged(string propertyName)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                NotifyPropertyChanged(propertyName);
            });
        }

        /// <summary>
        /// Fires on the calling thread, so it is called directly only inside lambdas that already
        /// run on the dispatcher.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
