/*
 * A node of the category tree shown on the Analyze page, with a ParentItem link and a Children
 * collection. Replacing or changing the children raises Children and HasChildDisplayed
 * notifications, posted through the UI dispatcher so they can start on any thread. Name and Size
 * raise no notifications.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Linq.Mapping;

namespace StorageAnalyzer
{
    public class StorageItem : INotifyPropertyChanged
    {
        public StorageItem()
        {
        }
        
        /// <summary>
        /// Null for a top-level item; Analyze's back handling uses this to choose where to return.
        /// </summary>
        public StorageItem ParentItem;

        public string _Name;
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }


        public long Size;
        private ObservableCollection<StorageItem> _Children;

        public ObservableCollection<StorageItem> Children
        {
            get { return _Children; }
            set
            {
                // Null and the same collection are ignored. The handler moves from the old
                // collection to the new one, so only the current collection reports changes.
                if ((value != null) && (value != _Children))
                {
                    if (_Children != null)
                        _Children.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(_Children_CollectionChanged);
                    _Children = value;
                    _Children.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(_Children_CollectionChanged);

                    DelegateNotifyPropertyChanged("Children");
                    DelegateNotifyPropertyChanged("HasChildDisplayed");
                }
            }
        }

        private void _Children_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
                DelegateNotifyPropertyChanged("Children");
                DelegateNotifyPropertyChanged("HasChildDisplayed");
        }

        public Visibility HasChildDisplayed
        {
            // Visible only with at least one child, so an empty collection collapses just like
            // null.
            get { return (Children != null && Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed); }
        }

        public string SizeText
        {
            get { return Helper.FormatFileSizeString(Size); }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        private void DelegateNotifyPropertyChanged(String propertyName)
        {
                // BeginInvoke queues the call, so listeners run later on the UI thread, not inside
                // the setter.
                Deployment.Current.Dispatcher.BeginInvoke(() => NotifyPropertyChanged(propertyName));
        }
        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
