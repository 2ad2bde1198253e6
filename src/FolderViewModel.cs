/*
 * Wraps rows of the file database as a browsable folder tree. The parameterless constructor loads
 * the row with ID 1 as the root. Child models hold their row and a link to their parent, which the
 * Analyze page follows when back is pressed. Children are fetched only when Items is first read:
 * the getter returns an empty collection at once, and a background thread queries the child rows
 * and adds them on the UI dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;

namespace StorageAnalyzer
{
    public class FolderViewModel : INotifyPropertyChanged
    {
        private FSItem _fsItem;
        public FolderViewModel Parent;
        /// <summary>
        /// Shared by the constructor and the loader; each opens a new context here and disposes it
        /// when finished.
        /// </summary>
        FSDataContext _fsDB;

        public FolderViewModel()
        {
            try
            {

                _fsDB = new FSDataContext(FSDataContext.DBConnectionString);
                // Single throws unless exactly one row has ID 1; the error is shown and _fsItem
                // stays null.
                _fsItem = (from item in _fsDB.Items
                           where item.ID == 1
                           select item).Single();
                Parent = null;

            }
            catch (Exception e)
            {
                Helper.ErrorMessage(e.Message);
            }
            finally { _fsDB.Dispose(); }
        }

        public FolderViewModel(FSItem fsItem, FolderViewModel parent)
        {
            Parent = parent;
            _fsItem = fsItem;
        }


        private ObservableCollection<FolderViewModel> _items;


        public FSItem fsItem
        {
            get { return _fsItem; }
            set
            {
                if (value != _fsItem)
                {
                    _fsItem = value;
                }
            }
        }


        public string Name
        {
            get { return fsItem.Name; }
        }

        public long Size
        {
            get { return fsItem.Size; }
        }

        public string SizeText
        {
            get { return Helper.FormatFileSizeString(Size); }
        }

        public bool IsFile
        {
            get { return fsItem.IsFile; }
        }

        public ObservableCollection<FolderViewModel> Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new ObservableCollection<FolderViewModel>();
                    // _items is set before the thread starts, so each model starts at most one
                    // load.
                    new Thread(LoadFolderItemsFromDatabase).Start();
                }
                return _items;
            }
        }

        private void LoadFolderItemsFromDatabase()
        {
            _fsDB = new FSDataContext(FSDataContext.DBConnectionString);
            try
            {
                // The query is deferred and runs only when the callback enumerates it, so the
                // context is disposed inside the callback and not here.
                var fsItems = from item in _fsDB.Items
                              where item.ParentID == _fsItem.ID
                              select item;
                Deployment.Current.Dispatcher.BeginInvoke(
                    () =>
                    {
                        foreach (FSItem item in fsItems)
                        {
                            // The row with ID 1 is the root and is never added as a child.
                            if (item.ID != 1)
                                _items.Add(new FolderViewModel(item, this));
                        }

                        // When the query returns no rows, one placeholder with a message as its
                        // name and default values (size zero, not a file) is added.
                        if (fsItems.Count() == 0)
                            _items.Add(new FolderViewModel(new FSItem()
                            {
                                Name = "此文件夹是空的",
                            }, this));
                        _fsDB.Dispose();
                    }
                );
            }

            catch (Exception e)
            {
                Helper.ErrorMessage(e.Message);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void NotifyAllPropertyChanged()
        {
            // An empty property name tells listeners that all properties may have changed.
            NotifyPropertyChanged(String.Empty);
        }
    }
}
