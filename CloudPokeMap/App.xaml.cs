/*
 * Sets up the Xamarin.Forms app: it registers the Syncfusion license, initializes OneSignal push
 * notifications with verbose logging, prompts the user for permission, and shows a MainPage built
 * from the startup parameter. When a notification is opened, its launch URL is passed to the
 * current MainPage through SetMap. Sleep and resume lifecycle events are forwarded to MainPage's
 * Pause and Resume.
 */
using OneSignalSDK.Xamarin;
using OneSignalSDK.Xamarin.Core;
using Syncfusion.Licensing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CloudPokeMap
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App(string startUpParam)
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            InitializeComponent();

            OneSignal.Default.LogLevel             = LogLevel.VERBOSE;
            OneSignal.Default.Initialize("YOUR_ONESIGNAL_APP_ID");
            OneSignal.Default.PromptForPushNotificationsWithUserResponse();
            OneSignal.Default.NotificationOpened   += new OneSignalSDKInternal.NotificationActionDelegate(_notificationOpened);

            MainPage = new MainPage(startUpParam);
        }

        void _notificationOpened(NotificationOpenedResult result)
        {
            var map = result.notification.launchUrl;
            // Notifications with no launch URL, or opened while some other page is the main page,
            // are ignored.
            if (!string.IsNullOrEmpty(map))
            {
                if (Current.MainPage is MainPage mainPage)
                    mainPage.SetMap(map);
            }
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
            (MainPage as MainPage).Pause();
        }

        protected override void OnResume()
        {
            (MainPage as MainPage).Resume();
        }
    }
}
