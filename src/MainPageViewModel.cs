/*
 * Holds the scan status shown on the main and unlock pages, and derives button states and texts
 * from it and from root access. The status is loaded lazily from application settings on first
 * read. During that load, a scan still marked as running without a busy worker is rolled back by
 * putting the backup database in place of the current one. Setters that change the status write it
 * back to settings and raise change notifications for the properties that depend on it. Loading
 * and saving hold a named mutex, so they do not interleave with any other holder of that name.
 */
namespace StorageAnalyzer
{
    using System;
    using System.ComponentModel;
    using System.IO.IsolatedStorage;
    using System.Threading;
    using System.Windows;
    using Microsoft.Phone.Shell;
    using WP7RootToolsSDK;

    public class MainPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The first read calls GetScanStatus, which assigns through this setter, so loading also
        /// saves the status and raises change for all properties at once.
        /// </summary>
        private ScanStatusModel ScanStatus
        {
            get
            {
                if (this._ScanStatus == null)
                {
                    GetScanStatus();
                }
                return this._ScanStatus;
            }
            set
            {
                _ScanStatus = value;
                // GetScanStatus already holds the named mutex when it reaches this save, and a
                // thread may wait again on a mutex it already owns, so the nested wait does not
                // block.
                SaveScanStatusToIsolatedStorage();
                NotifyAllPropertyChanged();
            }
        }

        private ScanStatusModel _ScanStatus;

        /// <summary>
        /// Serves both as the settings key and as the mutex name. Renaming it makes the next start
        /// find nothing and begin from a fresh status.
        /// </summary>
        private string StorageAnalyzerSetting = "StorageAnalyzerSetting";

        public MainPageViewModel()
        {
        }

        #region Models

        /// <summary>
        /// Scanning is checked before availability, so a running scan hides the last time even when
        /// one exists.
        /// </summary>
        public string LastScanTimeString
        {
            get
            {
                if (IsScanning)
                {
                    return "扫描过程中";
                }
                if (!IsLastScanAvailable)
                {
                    return "最后扫描时间：无";

                }
                return "最后扫描时间: " + LastScanTime.ToString();
            }
        }

        /// <summary>
        /// DateTime.MinValue means no scan point exists; IsLastScanAvailable and the button texts
        /// all test against it.
        /// </summary>
        public DateTime LastScanTime
        {
            get
            {
                return ScanStatus.LastScanTime;
            }
            set
            {
                // Only a real change notifies and saves. The names raised are the properties that
                // read this value, either directly or through IsLastScanAvailable.
                if (ScanStatus.LastScanTime != value)
                {
                    ScanStatus.LastScanTime = value;
                    NotifyPropertyChanged("LastScanTime");
                    NotifyPropertyChanged("LastScanTimeString");
                    NotifyPropertyChanged("IsLastScanAvailable");
                    NotifyPropertyChanged("IsAnalyzeButtonEnabled");
                    NotifyPropertyChanged("AnalyzeButtonStatus");
                    NotifyPropertyChanged("IsCleanButtonEnabled");
                    NotifyPropertyChanged("CleanButtonStatus");
                    NotifyPropertyChanged("ScanNowMessage");
                    NotifyPropertyChanged("ScanButtonStatus");
                    SaveScanStatusToIsolatedStorage();
                }
            }
        }

        public long TotalSize
        {
            get
            {
                return ScanStatus.TotalSize;
            }
            set
            {
                // AnalyzeButtonStatus is the only property that shows the size, so it is the only
                // dependent notified.
                if (ScanStatus.TotalSize != value)
                {
                    ScanStatus.TotalSize = value;
                    NotifyPropertyChanged("AnalyzeButtonStatus");
                    SaveScanStatusToIsolatedStorage();
                }
            }
        }

        public bool IsLastScanAvailable
        {
            get
            {
                // For example, a fresh status or a failed backup restore leaves LastScanTime at
                // MinValue, so this returns false and the analyze and clean buttons stay disabled.
                if (ScanStatus.LastScanTime != DateTime.MinValue)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Saved like LastScanTime and TotalSize, so that a scan which dies with the process is still
        /// marked as running at the next start, where GetScanStatus rolls it back.
        /// </summary>
        public bool IsScanning
        {
            get
            {
                return ScanStatus.IsScanning;
            }
            set
            {
                // Besides the texts that depend on it, this raises change for the scan now and
                // cancel buttons, whose enabled states flip together.
                if (value != ScanStatus.IsScanning)
                {
                    ScanStatus.IsScanning = value;
                    NotifyPropertyChanged("LastScanTimeString");
                    NotifyPropertyChanged("ScanButtonStatus");
                    NotifyPropertyChanged("IsAnalyzeButtonEnabled");
                    NotifyPropertyChanged("AnalyzeButtonStatus");
                    NotifyPropertyChanged("IsCleanButtonEnabled");
                    NotifyPropertyChanged("CleanButtonStatus");
                    NotifyPropertyChanged("IsScanning");
                    NotifyPropertyChanged("IsScanNowButtonEnabled");
                    NotifyPropertyChanged("IsCancelScanButtonEnabled");
                    NotifyPropertyChanged("ScanNowMessage");
                    SaveScanStatusToIsolatedStorage();
                }
            }
        }

        public bool IsRootAccessGranted
        {
            get
            {
                // Queried from the SDK on each read rather than cached, so bindings see a change
                // in root access whenever they are refreshed, such as on activation.
                return WP7RootToolsSDK.Environment.HasRootAccess();
            }
        }

        public bool IsRootButtonEnabled
        {
            get
            {
                return true;
            }
        }

        public string RootButtonStatus
        {
            get
            {
                if (IsRootAccessGranted)
                {
                    return "已获得root权限";
                }

                return "未获得root权限";
            }
        }

        /// <summary>
        /// Depends only on root access, not on whether a scan is already running.
        /// </summary>
        public bool IsScanButtonEnabled
        {
            get
            {
                return IsRootAccessGranted;
            }
        }

        public string ScanButtonStatus
        {
            get
            {
                if (IsScanning)
                {
                    return "扫描中...";
                }

                if (IsLastScanAvailable)
                {
                    return "最后一次扫描: " + LastScanTime.ToShortDateString();
                }

                return "点击扫描";
            }
        }

        /// <summary>
        /// Requires root, no running scan and an existing scan point; with root but mid-scan, for
        /// example, this is false.
        /// </summary>
        public bool IsAnalyzeButtonEnabled
        {
            get
            {
                return this.IsRootAccessGranted && !IsScanning && IsLastScanAvailable;
            }
        }

        public string AnalyzeButtonStatus
        {
            get
            {
                if (IsScanning)
                {
                    return "等待扫描结果";
                }
                if (IsLastScanAvailable)
                {
                    // A scan point with a TotalSize of zero gets its own fixed text, so the
                    // formatter's zero case is never reached from here.
                    if (TotalSize != 0)
                    {
                        return "总大小: " + Helper.FormatFileSizeString(TotalSize);
                    }
                    else
                    {
                        return "扫描点可用";
                    }
                }

                return "没有可用的扫描点";
            }
        }

        public bool IsCleanButtonEnabled
        {
            get
            {
                // Same three conditions as IsAnalyzeButtonEnabled.
                return this.IsRootAccessGranted && !IsScanning && IsLastScanAvailable;
            }
        }

        public string CleanButtonStatus
        {
            get
            {
                if (IsScanning)
                {
                    return "等待扫描结果";
                }

                // Outside a scan, an existing scan point always yields the same fixed text;
                // nothing here reads the scan results.
                if (IsLastScanAvailable)
                {
                    return "垃圾：未执行";
                }

                return "没有可用的扫描点";
            }
        }

        /// <summary>
        /// With root granted, exactly one of scan now and cancel is enabled; without root, both are
        /// off.
        /// </summary>
        public bool IsScanNowButtonEnabled
        {
            get
            {
                return this.IsRootAccessGranted && !IsScanning;
            }
        }

        public bool IsCancelScanButtonEnabled
        {
            get
            {
                return this.IsRootAccessGranted && IsScanning;
            }
        }

        public string ScanNowMessage
        {
            get
            {
                // Parts are appended, so while scanning with an earlier scan point the result is
                // the scanning text followed by the last scan time.
                string Message = "";
                if (IsScanning)
                {
                    Message = Message + "扫描中...\nI它通常需要2-5分钟 ";
                }

                if (IsLastScanAvailable)
                {
                    Message = Message + "最后扫描点: " + LastScanTime.ToString() + ".";
                }
                else
                {
                    Message = Message + "以前没有可用的扫描点";
                }

                return Message;
            }
        }

        /// <summary>
        /// The backing field is public, and writing it directly skips the change to the idle
        /// detection mode.
        /// </summary>
        public bool _UserIdleDetection;
        public bool UserIdleDetection
        {
            get
            {
                return _UserIdleDetection;
            }
            set
            {
                if (_UserIdleDetection != value)
                {
                    // True disables user idle detection, which keeps the screen from locking while
                    // the app runs.
                    if (value)//means the requiremnt is don't lock
                    {
                        PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
                    }
                    else
                    {
                        PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled;
                    }

                    _UserIdleDetection = value;
                }
                // Raised on every set, even when the value did not change.
                NotifyPropertyChanged("UserIdleDetection");
            }
        }


        #endregion

        #region Routines
        /// <summary>
        /// Runs on the first read of ScanStatus and leaves _ScanStatus set, either from the stored
        /// settings or as a fresh default.
        /// </summary>
        private void GetScanStatus()
        {
            // Named after the settings key, so this method and SaveScanStatusToIsolatedStorage
            // take the same lock.
            Mutex mutex = new Mutex(false, StorageAnalyzerSetting);
            mutex.WaitOne();
            try
            {
                IsolatedStorageSettings IsolatedStorageSettings = IsolatedStorageSettings.ApplicationSettings;
                if (IsolatedStorageSettings.Contains(StorageAnalyzerSetting))
                {
                    ScanStatusModel TempScanStatus = (ScanStatusModel)IsolatedStorageSettings[StorageAnalyzerSetting];

                    //If the status still IsScanning while BackGround not IsBusy, it means This process failed.
                    if (TempScanStatus.IsScanning && !App.ScanBackgroundWorker.IsBusy)
                    {
                        try
                        {
                            //move the backup Database to database
                            IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                            // Restores only when a backup exists. The current database is deleted
                            // first so the backup can be moved into its name; with no backup, both
                            // the database and LastScanTime are kept.
                            if (isf.FileExists(FSDataContext.BackDBFileName))
                            {
                                if (isf.FileExists(FSDataContext.DBFileName))
                                {
                                    isf.DeleteFile(FSDataContext.DBFileName);
                                }

                                isf.MoveFile(FSDataContext.BackDBFileName, FSDataContext.DBFileName);
                            }
                        }
                        catch
                        {
                            // As after a failed restore on cancel, no scan point is left.
                            TempScanStatus.LastScanTime = DateTime.MinValue;
                        }
                    }


                    // No scan from an earlier run can still be running; the flag mirrors a worker
                    // of this run that may be.
                    TempScanStatus.IsScanning = App.ScanBackgroundWorker.IsBusy;
                    // Assigning through the property saves the corrected flags back to settings
                    // and notifies all bindings.
                    ScanStatus = TempScanStatus;
                }
                else
                {
                    // First run: no scan point, zero size, and the worker's current busy state.
                    ScanStatus = new ScanStatusModel
                    {
                        TotalSize = 0,
                        LastScanTime = DateTime.MinValue,
                        IsScanning = App.ScanBackgroundWorker.IsBusy
                    };
                    IsolatedStorageSettings[StorageAnalyzerSetting] = ScanStatus;
                    IsolatedStorageSettings.Save();
                }
            }
            finally
            {
                // Released in finally so a failed read or restore does not leave the lock held for
                // the next load or save.
                mutex.ReleaseMutex();
                mutex.Dispose();
            }
        }

        private void SaveScanStatusToIsolatedStorage()
        {
            Mutex mutex = new Mutex(false, StorageAnalyzerSetting);
            mutex.WaitOne();
            try
            {
                IsolatedStorageSettings IsolatedStorageSettings = IsolatedStorageSettings.ApplicationSettings;
                // Uses the indexer or Add depending on whether the key exists; Save then writes
                // the settings to isolated storage.
                if (IsolatedStorageSettings.Contains(StorageAnalyzerSetting))
                {
                    IsolatedStorageSettings[StorageAnalyzerSetting] = ScanStatus;
                }
                else
                {
                    IsolatedStorageSettings.Add(StorageAnalyzerSetting, ScanStatus);
                }
                IsolatedStorageSettings.Save();
            }
            finally
            {
                mutex.ReleaseMutex();
                mutex.Dispose();
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (null != this.PropertyChanged)
            {
                // Handlers run synchronously on the calling thread; nothing here switches to the
                // UI thread.
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void NotifyAllPropertyChanged()
        {
            // An empty property name tells bindings that all properties may have changed; App
            // calls this on activation to refresh the page.
            this.NotifyPropertyChanged(string.Empty);
        }
    }
}
