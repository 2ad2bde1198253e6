/*
 * Scans a fixed list of top-level folders on a shared BackgroundWorker and stores each folder and
 * each non-ROM file as a database row that carries its parent's ID and its size. Before the scan,
 * the existing database file is moved to a backup name. If the scan is cancelled or fails, the
 * completion handler restores that backup. On success it publishes the total size and the scan
 * time to the shared view model. IDs come from the _id counter, which the recursive EnumFolder
 * calls share. The click handler attaches the worker's handlers and the completion handler
 * detaches them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;
using System.IO;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Resources;
using System.ComponentModel;

namespace StorageAnalyzer
{
    public partial class ScanNow : PhoneApplicationPage
    {
        #region Properties
        /// <summary>
        /// Created anew in each Background_Scan run and disposed in that run's finally block; the
        /// cancel path of the completion handler disposes it again.
        /// </summary>
        FSDataContext _db;
        /// <summary>
        /// The next row ID. It is reset to 1 for each scan, so the root gets 1, the first root
        /// folder 2 and that folder's first subfolder 3.
        /// </summary>
        int _id = 1;
        /// <summary>
        /// This is the app-wide worker, so the IsBusy check covers scans started from any instance
        /// of this page.
        /// </summary>
        BackgroundWorker bw = App.ScanBackgroundWorker;
        /// <summary>
        /// Each name is prefixed with a backslash to form the folder path that is passed to
        /// GetFolder.
        /// </summary>
        string[] RootFolderList = new string[] { "Application Data", "Applications", "DOCFILE", "My Documents", "Program Files", "provxml", "Temp", "UATemp", "Wallpapers", "Windows"};
        #endregion

        #region Constructor
        public ScanNow()
        {
            InitializeComponent();
            this.DataContext = App.MainPageViewModel;
        }
        #endregion

        #region Event Handler
        private void buttonScanNow_Click(object sender, RoutedEventArgs e)
        {
            // Tapping again while a scan runs does nothing.
            if (!App.ScanBackgroundWorker.IsBusy)
            {
                bw.DoWork += new DoWorkEventHandler(Background_Scan);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
                // Required for the CancelAsync call in buttonCancelScan_Click to be allowed.
                bw.WorkerSupportsCancellation = true;
                bw.RunWorkerAsync();
                App.MainPageViewModel.IsScanning = true;
            }
        }

        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Detaching here means the next click attaches exactly one copy of each handler.
            bw.DoWork -= new DoWorkEventHandler(Background_Scan);
            bw.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

            App.MainPageViewModel.IsScanning = false;

            // On cancel or failure, the partial database is replaced by the backup taken at scan
            // start, so the previous results return.
            if (e.Cancelled)
            {
                try
                {
                    _db.Dispose();
                    IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
                    if (storage.FileExists(FSDataContext.BackDBFileName))
                    {
                        if (storage.FileExists(FSDataContext.DBFileName))
                            storage.DeleteFile(FSDataContext.DBFileName);
                        storage.MoveFile(FSDataContext.BackDBFileName, FSDataContext.DBFileName);
                    }
                }
                catch
                {
                    // If restoring the backup throws, the last scan time is reset to
                    // DateTime.MinValue.
                    App.MainPageViewModel.LastScanTime = DateTime.MinValue;
                }
            }
            else
            {
                App.MainPageViewModel.LastScanTime = DateTime.Now;
                // e.Result holds the root item's summed size; it is read only here, because
                // reading Result on a cancelled run throws.
                App.MainPageViewModel.TotalSize = Convert.ToInt64(e.Result);
                App.CategoryViewModel = null; 
            }

            App.MainPageViewModel.UserIdleDetection = false;
        }

        void Background_Scan(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            try
            {
                // Any earlier backup is deleted first so the move to the backup name has no
                // existing file in its way; any error here is swallowed and the scan proceeds
                // without a backup.
                IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
                if (storage.FileExists(FSDataContext.DBFileName))
                {
                    if (storage.FileExists(FSDataContext.BackDBFileName))
                        storage.DeleteFile(FSDataContext.BackDBFileName);
                    storage.MoveFile(FSDataContext.DBFileName, FSDataContext.BackDBFileName);
                }
            }
            catch
            { }

            _db = new FSDataContext(FSDataContext.DBConnectionString);
            try
            {
                if (!_db.DatabaseExists())
                    _db.CreateDatabase();
                else
                {
                    // Deleting and recreating makes every scan start from an empty table.
                    _db.DeleteDatabase();
                    _db.CreateDatabase();
                }

                _id = 1;
                // The root is its own parent, and it is inserted only after the loop, once its
                // size is known.
                FSItem root_item = new FSItem { ID = _id, ParentID = _id, Name = "", Size=0, IsFile=false };
                _id++;
                foreach (string Folder in RootFolderList)
                {
                    int FolderID;
                    // Cancellation is checked between root folders; a cancelled scan still inserts
                    // the root row with a partial total.
                    if (worker.CancellationPending)
                        break;
                    FolderID = _id++;
                    WP7RootToolsSDK.Folder f = WP7RootToolsSDK.FileSystem.GetFolder("\\" + Folder);
                    long folder_size = EnumFolder(f, FolderID, worker);
                    // The subtree rows queued by EnumFolder are submitted together with this
                    // folder's row.
                    _db.Items.InsertOnSubmit(new FSItem { ID = FolderID, Name = Folder, Size = folder_size, IsFile = f.IsFile, ParentID = root_item.ID });
                    _db.SubmitChanges();
                    root_item.Size += folder_size;
                }
                _db.Items.InsertOnSubmit(root_item);
                _db.SubmitChanges();

                // Marking the run cancelled makes the completion handler restore the backup.
                if (worker.CancellationPending)
                    e.Cancel = true;
                e.Result = root_item.Size;
            }
            catch (Exception ex)
            {
                Helper.ErrorMessage(ex.Message);
                // A failed scan is rolled back like a cancelled one.
                e.Cancel = true;
            }
            finally { _db.Dispose(); }
        }

        /// <summary>
        /// Recursively sums the sizes of non-ROM files and queues one row per entry; for example,
        /// files of 100 and 50 (ROM) plus a subfolder holding 30 give 130.
        /// </summary>
        long EnumFolder(WP7RootToolsSDK.Folder ParentFolder, int ParentID, BackgroundWorker Worker)
        {
            long total_size = 0;
            foreach (WP7RootToolsSDK.FileSystemEntry entry in ParentFolder.GetSubItems())
            {
                int FolderID;
                if (Worker.CancellationPending)
                    break;
                if (entry.IsFolder)
                {
                    // The ID is taken before the recursion, so a folder's ID is lower than those
                    // of all its descendants.
                    FolderID = _id++;
                    WP7RootToolsSDK.Folder f = entry as WP7RootToolsSDK.Folder;
                    long size = EnumFolder(f, FolderID, Worker);
                    total_size += size;
                    _db.Items.InsertOnSubmit(new FSItem
                    {
                        ID = FolderID,
                        Name = entry.Name,
                        Size = size,
                        IsFile = false,
                        ParentID = ParentID
                    });
                }
                else if (entry.IsFile)
                {
                    WP7RootToolsSDK.File f = entry as WP7RootToolsSDK.File;
                    // ROM files are neither counted nor stored.
                    if (!f.IsInRom)
                    {
                        total_size += f.Size;
                        _db.Items.InsertOnSubmit(new FSItem
                        {
                            ID = _id++,
                            Name = f.Name,
                            Size = f.Size,
                            IsFile = true,
                            ParentID = ParentID
                        });
                    }
                }
            }
            return total_size;
        }
        
        private void buttonCancelScan_Click(object sender, RoutedEventArgs e)
        {
            // The flag becomes true only once a scan has started; calling CancelAsync without it
            // would throw.
            if (bw.WorkerSupportsCancellation == true)
            { bw.CancelAsync(); }
            // Goes back whether or not a scan was running.
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }
        #endregion
    }
}
