/*
 * Maps one row of a LINQ to SQL table that describes a file or folder. ParentID holds the ID of
 * the containing folder, which forms the tree that FolderViewModel walks. Every setter writes only
 * when the value differs, raising PropertyChanging before the write and PropertyChanged after it,
 * so the data context can track changed rows and bound views refresh.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;

namespace StorageAnalyzer
{
    [Table]
    public class FSItem : INotifyPropertyChanged, INotifyPropertyChanging
    {
        private int _ID;
        /// <summary>
        /// Primary key that cannot be null; FolderViewModel treats the row with ID 1 as the root.
        /// </summary>
        [Column(IsPrimaryKey = true, CanBeNull = false)]
        public int ID
        {
            get
            {
                return _ID;
            }
            set
            {
                if (_ID != value)
                {
                    NotifyPropertyChanging("ID");
                    _ID = value;
                    NotifyPropertyChanged("ID");
                }
            }
        }

        private string _name;
        [Column]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Strings compare by value here, so assigning an equal string raises no events.
                if (_name != value)
                {
                    NotifyPropertyChanging("Name");
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        private long _size;
        [Column]
        public long Size
        {
            get
            {
                return _size;
            }
            set
            {
                if (_size != value)
                {
                    NotifyPropertyChanging("Size");
                    _size = value;
                    NotifyPropertyChanged("Size");
                }
            }
        }

        private bool _isFile;
        [Column]
        public bool IsFile
        {
            get
            {
                return _isFile;
            }
            set
            {
                if (_isFile != value)
                {
                    NotifyPropertyChanging("IsFile");
                    _isFile = value;
                    NotifyPropertyChanged("IsFile");
                }
            }
        }


        /// <summary>
        /// Compared with a folder's ID to load its children; a new FSItem, such as
        /// FolderViewModel's empty-folder placeholder, keeps zero here until it is set.
        /// </summary>
        private int _parentID;
        [Column]
        public int ParentID
        {
            get { return _parentID; }
            set
            {
                if (_parentID != value)
                {
                    NotifyPropertyChanging("ParentID");
                    _parentID = value;
                    NotifyPropertyChanged("ParentID");
                }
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

        public event PropertyChangingEventHandler PropertyChanging;
        /// <summary>
        /// Raised before a write, so a listener can record the old state first.
        /// </summary>
        private void NotifyPropertyChanging(String propertyName)
        {
            if (null != PropertyChanging)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }
    }
}
