/*
 * Checks the state after launch: the default or linked URL, the three tabs, push and licence
 * setup, location permission requests, and the web view settings and handlers the app installs.
 */
using System.Linq;
using AndroidX.Core.App;
using CloudPokeMap.Droid;
using OneSignalSDK.Xamarin;
using OneSignalSDK.Xamarin.Core;
using Syncfusion.Licensing;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static CloudPokeMap.Tests.Host;

namespace CloudPokeMap.Tests
{
    public class StartTests
    {
        [Fact]
        public void LauncherOpensTheDefaultMapAndSetsUpTheApp()
        {
            Start();

            Assert.Equal("https://mapsite.example/pokemongo/map?init=1", Web.Url);
            Assert.Equal(0, Tabs.SelectedIndex);
            Assert.Equal(new[] { "Map", "News", "Settings" }, Tabs.Items.Cast<SfTabItem>().Select(tab => tab.Title));
            Assert.Equal("New info (Japanese)", Screen.FindByName<SwitchCell>("pushNewinfoJa").Text);
            Assert.Equal("Device", Screen.FindByName<TableSection>("Setting2").Title);

            Assert.Equal("YOUR_ONESIGNAL_APP_ID", OneSignal.Default.AppId);
            Assert.Equal(LogLevel.VERBOSE, OneSignal.Default.LogLevel);
            Assert.True(OneSignal.Default.Prompted);
            Assert.Equal("YOUR_SYNCFUSION_LICENSE_KEY", SyncfusionLicenseProvider.Key);
            // Coarse location is requested before fine, in this order.
            Assert.Equal(new[] { Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation }, ActivityCompat.Requested);

            Assert.True(Web.Settings.JavaScriptEnabled);
            Assert.True(Web.Settings.GeolocationEnabled);
            Assert.False(Web.Settings.SupportMultipleWindows);
            // The user agent is the system http.agent value with " pokemap/1" appended.
            Assert.Equal(Java.Lang.JavaSystem.GetProperty("http.agent") + " pokemap/1", Web.Settings.UserAgentString);
            Assert.IsType<CustomDownloadListener>(Web.DownloadListener);
            Assert.IsType<CustomWebChromeClient>(Web.WebChromeClient);
            // A call to the Settings interface that answers through onResult shows that the
            // interface is registered.
            Web.CallJavascriptInterface("Settings", "getGameTags");
            Assert.StartsWith("javascript:Settings.onResult(", Web.Evaluated.Last());
            // The renderer must point back to MapView, since the tests reach the native WebView
            // through it.
            Assert.Same(MapView, ((WebViewRenderer)MapView.renderer).Element);
        }

        [Fact]
        public void LinkOpensThatUrlInTheMapView()
        {
            // A VIEW intent's URL replaces the default map page at start.
            Start(Link("https://maps.example/some/place"));

            Assert.Equal("https://maps.example/some/place", Web.Url);
        }
    }
}
