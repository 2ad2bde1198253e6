// Stand-in for the controls of the Windows Phone 7.1 runtime (Silverlight and Microsoft.Phone),
// which cannot be had here: the members that StorageAnalyzer and its XAML use, and no more.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    /// <summary>
    /// Children or items whose elements take their owner as parent.
    /// </summary>
    public class ItemCollection : Collection<object>
    {
        readonly FrameworkElement owner;

        internal ItemCollection(FrameworkElement owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// An element that already has a parent is just moved here; Silverlight throws when such an
        /// element is added to a second collection.
        /// </summary>
        protected override void InsertItem(int index, object item)
        {
            base.InsertItem(index, item);
            owner.Adopt(item);
        }

        internal IEnumerable<FrameworkElement> Elements
        {
            get { return this.OfType<FrameworkElement>(); }
        }
    }

    public class ContentControl : FrameworkElement
    {
        object content;
        public object Content
        {
            get { return content; }
            set { content = value; Adopt(value); }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Enumerable.Repeat(content, 1).OfType<FrameworkElement>(); }
        }
    }

    public class Page : ContentControl
    {
        public NavigationService NavigationService { get; internal set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new ItemCollection(this);
        }

        public ItemCollection Children { get; private set; }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Children.Elements; }
        }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        string text;
        public string Text
        {
            get { return text; }
            // Text starts as null here, while Silverlight's TextBlock starts with an empty string.
            set { ClearBinding("Text"); text = value; }
        }

        Brush foreground;
        public Brush Foreground
        {
            get { return foreground; }
            set { ClearBinding("Foreground"); foreground = value; }
        }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal virtual void OnClick()
        {
            if (Click != null)
                Click(this, new RoutedEventArgs());
        }
    }

    public class HyperlinkButton : Button
    {
        public Uri NavigateUri { get; set; }

        /// <summary>
        /// With NavigateUri set, Click is not raised here; Silverlight's HyperlinkButton raises
        /// Click and then navigates.
        /// </summary>
        internal override void OnClick()
        {
            if (NavigateUri == null)
                base.OnClick();
            else
                ((Microsoft.Phone.Controls.PhoneApplicationFrame)Application.Current.RootVisual).Navigate(NavigateUri);
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>
    /// Items follow ItemsSource, each shown through ItemTemplate with the item as its data context.
    /// </summary>
    public class ListBox : FrameworkElement
    {
        readonly List<FrameworkElement> containers = new List<FrameworkElement>();
        IEnumerable itemsSource;
        int selectedIndex = -1;

        public ListBox()
        {
            Items = new ItemCollection(this);
        }

        public ItemCollection Items { get; private set; }
        public DataTemplate ItemTemplate { get; set; }
        public event SelectionChangedEventHandler SelectionChanged;

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                ClearBinding("ItemsSource");
                if (itemsSource is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)itemsSource).CollectionChanged -= SourceChanged;
                itemsSource = value;
                if (itemsSource is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)itemsSource).CollectionChanged += SourceChanged;
                Generate();
                Select(-1);
            }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set { Select(value); }
        }

        public object SelectedItem
        {
            get { return selectedIndex >= 0 && selectedIndex < Items.Count ? Items[selectedIndex] : null; }
        }

        internal IList<FrameworkElement> Containers
        {
            get { return containers; }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return containers; }
        }

        void Select(int index)
        {
            object old = SelectedItem;
            selectedIndex = index;
            if (old != SelectedItem && SelectionChanged != null)
                SelectionChanged(this, new SelectionChangedEventArgs());
        }

        /// <summary>
        /// Only an Add raised on the UI thread is inserted in place; any other change rebuilds
        /// every container, and a change from another thread is queued for the UI thread, where
        /// Silverlight throws an invalid cross-thread access.
        /// </summary>
        void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && Deployment.Current.Dispatcher.CheckAccess())
            {
                for (int i = 0; i < e.NewItems.Count; i++)
                    Insert(e.NewStartingIndex + i, e.NewItems[i]);
            }
            else
                Deployment.Current.Dispatcher.Run(Generate);
        }

        void Generate()
        {
            Items.Clear();
            containers.Clear();
            if (itemsSource != null)
                foreach (object item in itemsSource)
                    Insert(Items.Count, item);
        }

        /// <summary>
        /// With no ItemTemplate an item becomes a TextBlock of its string, and no ListBoxItem wraps
        /// any container as in Silverlight.
        /// </summary>
        void Insert(int index, object item)
        {
            Items.Insert(index, item);
            FrameworkElement container = ItemTemplate == null ? new TextBlock { Text = Convert.ToString(item) } : (FrameworkElement)ItemTemplate.LoadContent();
            container.DataContext = item;
            containers.Insert(index, container);
            Adopt(container);
        }
    }
}

namespace Microsoft.Phone.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public class PhoneApplicationPage : Page
    {
        protected internal virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }
    }

    /// <summary>
    /// Shows one page at a time and keeps the pages left behind on its back stack.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        readonly Stack<Page> backStack = new Stack<Page>();
        readonly NavigationService navigationService;

        /// <summary>
        /// The frame that the app created last: the phone navigates it to the first page.
        /// </summary>
        internal static PhoneApplicationFrame Created;

        public PhoneApplicationFrame()
        {
            navigationService = new NavigationService(this);
            Created = this;
        }

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool CanGoBack
        {
            get { return backStack.Count > 0; }
        }

        /// <summary>
        /// Navigation completes before Navigate returns here, and the page left gets no
        /// OnNavigatedFrom; on the phone Navigate only starts an asynchronous navigation.
        /// </summary>
        public bool Navigate(Uri source)
        {
            Page page;
            try
            {
                page = (Page)XamlLoader.CreatePage(Application.Current.GetType().Assembly, source.OriginalString);
            }
            catch (Exception e)
            {
                NavigationFailedEventArgs args = new NavigationFailedEventArgs { Exception = e, Uri = source };
                if (NavigationFailed != null)
                    NavigationFailed(this, args);
                if (args.Handled)
                    return false;
                throw;
            }
            if (Content is Page)
                backStack.Push((Page)Content);
            Show(page, source);
            return true;
        }

        public void GoBack()
        {
            Show(backStack.Pop(), null);
        }

        void Show(Page page, Uri source)
        {
            page.NavigationService = navigationService;
            Content = page;
            NavigationEventArgs e = new NavigationEventArgs(page, source);
            page.OnNavigatedTo(e);
            if (Navigated != null)
                Navigated(this, e);
        }
    }

    public class Pivot : FrameworkElement
    {
        public Pivot()
        {
            Items = new ItemCollection(this);
        }

        public ItemCollection Items { get; private set; }
        /// <summary>
        /// Setting SelectedIndex raises no SelectionChanged here, unlike the phone's Pivot.
        /// </summary>
        public int SelectedIndex { get; set; }
        public string Title { get; set; }

        public object SelectedItem
        {
            get { return Items[SelectedIndex]; }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Items.Elements; }
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }
}

namespace Microsoft.Phone.Shell
{
    using System;

    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    /// <summary>
    /// Created by App.xaml; raises the app's lifetime events when the phone starts, switches away,
    /// back and closes it.
    /// </summary>
    public class PhoneApplicationService
    {
        public static PhoneApplicationService Current { get; private set; }

        public PhoneApplicationService()
        {
            Current = this;
        }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void OnLaunching()
        {
            if (Launching != null)
                Launching(this, new LaunchingEventArgs());
        }

        /// <summary>
        /// Deactivated and Activated are raised back to back here and the app stays in memory, so
        /// it is never tombstoned.
        /// </summary>
        internal void OnSwitch()
        {
            if (Deactivated != null)
                Deactivated(this, new DeactivatedEventArgs());
            if (Activated != null)
                Activated(this, new ActivatedEventArgs());
        }

        internal void OnClosing()
        {
            if (Closing != null)
                Closing(this, new ClosingEventArgs());
        }
    }
}
