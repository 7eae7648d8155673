/*
 * Application root: the constructor builds a TransitionFrame as the root frame. Launch reads the
 * Marketplace license into a static trial flag that pages read through IsTrial. On the very first
 * launch of a trial copy it shows a one-time notice in Japanese or Chinese. Quit ends the app by
 * throwing a QuitException, which the unhandled-exception handler returns from early without
 * breaking into the debugger. The root frame becomes the visible root only after the first
 * navigation completes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Marketplace;

namespace PictureCutter
{
    public partial class App : Application
    {
        private static LicenseInformation _LicenseInfo = new LicenseInformation();
        /// <summary>
        /// Defaults to true, so anything reading IsTrial before CheckLicense has run sees a trial
        /// copy.
        /// </summary>
        private static Boolean _IsTrial = true;

        public PhoneApplicationFrame RootFrame { get; private set; }
        public Boolean IsTrial { get { return _IsTrial; } }

        private void CheckLicense()
        {
            // Called only from Application_Launching, so the license is not re-read when the app
            // is reactivated.
            _IsTrial = _LicenseInfo.IsTrial();
        }
        
        /// <summary>
        /// Marker type, recognised by Application_UnhandledException so that a deliberate Quit is
        /// told apart from real errors.
        /// </summary>
        public class QuitException : Exception
        {
            public QuitException()
                : base()
            { }
        }

        public App()
        {
            // Subscribed first, so exceptions raised in the rest of construction also reach the
            // handler.
            UnhandledException += Application_UnhandledException;
            InitializeComponent();
            InitializePhoneApplication();
            // Frame-rate counter on, and idle lock off, only while a debugger is attached.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }

            // Gives the frame the current UI culture's language, so XAML text and formatting
            // follow the phone's language.
            RootFrame.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
        }        

        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            CheckLicense();

            System.IO.IsolatedStorage.IsolatedStorageSettings s = System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings;
            // Only the presence of the key matters, not its value; saving at once makes the notice
            // appear on one launch only, even if the app is later killed.
            if (!s.Contains("FirstLaunch"))
            {
                s.Add("FirstLaunch", true);
                s.Save();

                if (IsTrial)
                {
                    // A ja-JP culture gets the Japanese notice; every other culture gets the
                    // Chinese one.
                    if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name == "ja-JP")
                    {
                        MessageBox.Show("試用版のライブタイル作成モードは\n1アイテムのみ作成できます。\nカットモードの制限はありません。", "試用版について", MessageBoxButton.OK);
                    }
                    else
                    {
                        MessageBox.Show("在创建模式下,你只能创建一个动态瓷砖项目.                                   \n在裁切模式里,你将没有任何限制.                  ", "试用版限制            ", MessageBoxButton.OK);
                    }
                }
            }
        }

        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        private void RootFrame_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        public static void Quit()
        {
            // The exception is left unhandled on purpose; the handler returns without setting
            // Handled, so the runtime ends the app.
            throw new QuitException();
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is QuitException)
                return;

            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        #region Phone application initialization

        private bool phoneApplicationInitialized = false;

        private void InitializePhoneApplication()
        {
            // Guards against building a second frame if this is called again.
            if (phoneApplicationInitialized)
                return;

            RootFrame = new TransitionFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        private void CompleteInitializePhoneApplication(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Assigning the root visual only after the first navigation keeps the splash screen up
            // until the first page is ready.
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Unsubscribed so that later navigations do not run this again.
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
