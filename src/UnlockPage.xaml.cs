/*
 * Page whose bindings read the one shared main view model.
 */
namespace StorageAnalyzer
{
    using System.Windows;
    using Microsoft.Phone.Controls;
    public partial class UnlockPage : PhoneApplicationPage
    {
        public UnlockPage()
        {
            InitializeComponent();
            DataContext = App.MainPageViewModel;
        }
    }
}
