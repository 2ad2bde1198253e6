/*
 * Start page that binds to the shared App.MainPageViewModel and sends the user to the Scan,
 * Analyze, Clean or Unlock pages. Each tile tap first checks the matching enabled flag on the view
 * model and does nothing if it is false. The scan button navigates without any check.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace StorageAnalyzer
{
    public partial class MainPage : PhoneApplicationPage
    {
        // Constructor
        public MainPage()
        {
            InitializeComponent();
            // Set once in the constructor; the view model lives on App, so its flags outlast this
            // page instance.
            DataContext = App.MainPageViewModel;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
        }

        private void buttonScanNow_Click(object sender, RoutedEventArgs e)
        {
            // Relative URIs point into the app's own pages under /Pages.
            Uri target = new Uri("/Pages/ScanNow.xaml", UriKind.Relative);
            NavigationService.Navigate(target);
        }

        private void buttonAnalyzeNow_Click(object sender, RoutedEventArgs e)
        {
        }

        private void GridButtonRoot_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (App.MainPageViewModel.IsRootButtonEnabled)
            {
                Uri target = new Uri("/Pages/UnlockPage.xaml", UriKind.Relative);
                NavigationService.Navigate(target);
            }
        }

        private void GridButtonScan_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Same destination as buttonScanNow_Click, but only when IsScanButtonEnabled is true.
            if (App.MainPageViewModel.IsScanButtonEnabled)
            {
                Uri target = new Uri("/Pages/ScanNow.xaml", UriKind.Relative);
                NavigationService.Navigate(target);
            }
        }

        private void GridButtonAnalyze_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (App.MainPageViewModel.IsAnalyzeButtonEnabled)
            {
                Uri target = new Uri("/Pages/Analyze.xaml", UriKind.Relative);
                NavigationService.Navigate(target);
            }
        }

        private void GridButtonClean_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (App.MainPageViewModel.IsCleanButtonEnabled)
            {
                Uri target = new Uri("/Pages/Clean.xaml", UriKind.Relative);
                NavigationService.Navigate(target);
            }
        }
    }
}
