using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using PrivatePhoto.Resources;

namespace PrivatePhoto
{
    public partial class App : Application
    {

        public const string ApplicationName = "PRIVATE PHOTO";

        public string CurrSelectedLocMedLib { get; set; }
        public string CurrSelectedMedLib { get; set; }
        public string PrivateAlbumRoot { get { return _privateAlbumRoot; } }

        public bool IsAppReActivated { get; set; }
        public bool IsNavigationFromSaveMediaComplete { get; set; }

        //trial
        public int TrialAlbumLimitCount { get { return _nTrialAlbumLimitCount; } }
        public int TrialPhotoLimitCount { get { return _nTrialPhotoLimitCount; } }
        public bool IsTrial { get { return _isTrial; } }
        public int ReviewCounterResetValue { get { return _nReviewCounterResetValue; } }
        public bool IsAppLaunched { get; set; }



        private string _privateAlbumRoot = "LocalMediaLibrary";
        private const int _nTrialPhotoLimitCount = 9;
        private const int _nTrialAlbumLimitCount = 2;
        private bool _isTrial = true;
        private const int _nReviewCounterResetValue = 15;
        private LicenseInformation _licenseInformation = new LicenseInformation();
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions.
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            this.IsAppReActivated = true;
            this.CheckTrialMode();
            this.IsAppLaunched = true;
            
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            this.IsAppReActivated = true;
            this.CheckTrialMode();
            this.IsAppLaunched = false;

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


        // Code to execute if a navigation fails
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
            RootFrame = new TransitionFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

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

        private void CheckTrialMode()
        {
            _isTrial = _licenseInformation.IsTrial();
        }
    }
}
