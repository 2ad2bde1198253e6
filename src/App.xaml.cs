namespace StorageAnalyzer
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;

    public partial class App : Application
    {
        #region Properties

        /// <summary>
        /// One view model is shared by all pages and lives as long as the process does.
        /// </summary>
        private static MainPageViewModel _MainPageViewModel = null;
        public static MainPageViewModel MainPageViewModel
        {
            get
            {
                if (_MainPageViewModel == null)
                {
                    _MainPageViewModel = new MainPageViewModel();
                }
                return _MainPageViewModel;
            }
        }

        public static CategoryViewModel CategoryViewModel = null;

        /// <summary>
        /// One worker for the whole app, so any page can check IsBusy to tell whether a scan is
        /// running.
        /// </summary>
        private static BackgroundWorker _ScanBackgroundWorker;
        public static BackgroundWorker ScanBackgroundWorker
        {
            get
            {
                if (_ScanBackgroundWorker == null)
                {
                    _ScanBackgroundWorker = new BackgroundWorker();
                }

                return _ScanBackgroundWorker;
            }
        }

        public PhoneApplicationFrame RootFrame
        {
            get;
            private set;
        }
        #endregion

        public App()
        {
            //  Enables debugging of Windows Phone applications when the debugger is attached.
            UnhandledException += new EventHandler<ApplicationUnhandledExceptionEventArgs>(this.Application_UnhandledException);

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            #region Debug
            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Current.Host.Settings.EnableFrameRateCounter = true;
                //And User Not Idle Detection Mode
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
                //(It maybe detected as memory issue if the application Idle too long in AppBar)
            }
            #endregion
        }

        #region

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // Ensure that application state is restored appropriately
            App.MainPageViewModel.NotifyAllPropertyChanged();          
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {

        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }


        #endregion

        // Do not add any additional code to this method
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Set only after the handlers are attached, so a second call never registers them
            // twice.
            phoneApplicationInitialized = true;

            
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion

    }
}
