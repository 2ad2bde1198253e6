/*
 * Lets the user browse storage use in two pivot tabs: a category tree in MainListBox and a folder
 * tree in FolderListBox. Selecting an item moves down a level by swapping the list's source or
 * data context. Until the top is reached, the back key moves up one level instead of leaving the
 * page.
 */
using System.Windows.Navigation;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using StorageAnalyzer;
using System.ComponentModel;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Info;
using System.Windows;


namespace StorageAnalyzer
{
    public partial class Analyze : PhoneApplicationPage
    {

        /// <summary>
        /// Static, so every instance of the page shares one root folder model, and its root row is
        /// read from the database only once.
        /// </summary>
        static private FolderViewModel FolderViewModel = null;

        // Constructor
        public Analyze()
        {
            InitializeComponent();
        }
        // When page is navigated to set data context to detail page
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (App.CategoryViewModel == null)
                App.CategoryViewModel = new CategoryViewModel();
            DataContext = App.CategoryViewModel;

            if (FolderViewModel == null)
                FolderViewModel = new FolderViewModel();
            FolderListBox.DataContext = FolderViewModel;
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;
            if (lb == null || lb.SelectedItem == null)
                return;

            StorageItem si = lb.SelectedItem as StorageItem;
            if (si == null)
                return;

            // Items with no children are not opened, and the list keeps showing the current level.
            if (si.Children == null || si.Children.Count == 0)
                return;
            // Moving down replaces the list's items with the selected item's children in place,
            // and OnBackKeyPress reverses this.
            lb.ItemsSource = si.Children;
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            if (StorageAnalyzerPivot.SelectedIndex == 0)
            {

                if (MainListBox.ItemsSource != null)
                {
                    // The first item shown tells which level is on screen, because its parent owns
                    // the visible children. Example: if B's children are shown and B's parent is
                    // A, back shows A.Children, the level that holds B. If B has no parent, the
                    // top-level category items return.
                    StorageItem si = MainListBox.Items[0] as StorageItem;
                    if (si != null)
                    {
                        if (si.ParentItem != null)
                        {
                            if (si.ParentItem.ParentItem == null)
                                MainListBox.ItemsSource = App.CategoryViewModel.Items;
                            else
                                MainListBox.ItemsSource = si.ParentItem.ParentItem.Children;
                            e.Cancel = true;
                            return;
                        }
                    }
                }
            }
            else if (StorageAnalyzerPivot.SelectedIndex == 1)
            {
                if (FolderListBox.DataContext is FolderViewModel)
                {
                    FolderViewModel fsi = FolderListBox.DataContext as FolderViewModel;
                    if (fsi.Parent != null)
                    {
                        FolderListBox.DataContext = fsi.Parent;
                        e.Cancel = true;
                        return;
                    }
                }
            }
            // Reached at the top level of either tab, so normal back navigation leaves the page.
            e.Cancel = false;
        }

        private void FolderListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FolderListBox.SelectedItem == null)
                return;

            FolderViewModel f = FolderListBox.SelectedItem as FolderViewModel;
            if (f == null)
                return;

            if (f.IsFile)
                return;

            // Folders of size zero are not opened. This includes the placeholder entry that
            // FolderViewModel adds for an empty folder, whose size is zero and which is not a
            // file.
            if (f.Size == 0)
                return;

            FolderListBox.DataContext = f;


        }
    }
}
