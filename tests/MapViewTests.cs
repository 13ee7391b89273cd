/*
 * Checks how the map web view is steered. View intents and opened notifications load a URL and
 * return to the map tab. Link clicks are split between the web view and the device launcher, and
 * the page's pclVersion value can move the app to the News tab and change that split. Back, pause
 * and resume are driven on the activity as Android would drive them.
 */
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Widget;
using OneSignalSDK.Xamarin;
using Xamarin.Essentials;
using Xunit;
using static CloudPokeMap.Tests.Host;

namespace CloudPokeMap.Tests
{
    public class MapViewTests
    {
        /// <summary>
        /// Start loads this with ?init=1, so that is the first page in the history.
        /// </summary>
        const string Map = "https://mapsite.example/pokemongo/map";

        [Fact]
        public void NewViewIntentOpensTheLinkOnTheMapTab()
        {
            Start();
            Tabs.SelectedIndex = 2;

            Activity.PerformNewIntent(Link("https://maps.example/other"));
            Assert.Equal("https://maps.example/other", Web.Url);
            Assert.Equal(0, Tabs.SelectedIndex);

            // Only a VIEW intent with data is followed: MAIN with a URL and VIEW without one leave
            // the page as it was.
            Activity.PerformNewIntent(new Intent(Intent.ActionMain) { Data = Android.Net.Uri.Parse("https://maps.example/main") });
            Activity.PerformNewIntent(new Intent(Intent.ActionView));
            Assert.Equal("https://maps.example/other", Web.Url);
        }

        [Fact]
        public void OpenedNotificationOpensItsLaunchUrlOnTheMapTab()
        {
            Start();
            Tabs.SelectedIndex = 2;

            // An empty launch URL is ignored, so the tab does not move.
            OneSignal.Default.OpenNotification("");
            Assert.Equal(2, Tabs.SelectedIndex);

            OneSignal.Default.OpenNotification(Map + "?id=7");
            Assert.Equal(Map + "?id=7", Web.Url);
            Assert.Equal(0, Tabs.SelectedIndex);
        }

        [Fact]
        public void PageVersionTenSelectsTheFeedTab()
        {
            Start(Link("https://maps.example/some/place"));
            // Loading the start link reads no page value; pclVersion is read only once the page
            // follows a link.
            Assert.Empty(Web.Evaluated);

            Web.PageValues["pclVersion"] = "10";
            Web.FollowLink("https://mapsite.example/pokego/map");

            Assert.Equal(new[] { "pclVersion" }, Web.Evaluated);
            Assert.Equal(1, Tabs.SelectedIndex);
        }

        [Fact]
        public void MissingPageVersionIsReadOnce()
        {
            Start();
            Web.PageValues["pclVersion"] = "10";
            Web.FollowLink(Map + "?x=2");

            Assert.Equal(new[] { "pclVersion" }, Web.Evaluated);
            // Here pclVersion is read, but for this URL the tab stays on the map.
            Assert.Equal(0, Tabs.SelectedIndex);
        }

        [Fact]
        public void ExternalLinksGoToTheLauncher()
        {
            Start();
            Web.FollowLink("https://line.me/R/msg/text/hi");
            Web.FollowLink("https://mapsite.example/pokemongo/data/1");
            // Start does not reset Handled, so it is restored afterwards. With no handler for
            // https, the link is neither launched nor loaded.
            Launcher.Handled.Remove("https://");
            Web.FollowLink("https://twitter.com/intent/tweet");
            Launcher.Handled.Add("https://");

            Assert.Equal(new[] { "https://line.me/R/msg/text/hi" }, Launcher.Opened);
            Assert.Equal("https://mapsite.example/pokemongo/data/1", Web.Url);
        }

        [Fact]
        public void WithPageVersionTenTheSiteDataLinksGoToTheLauncherToo()
        {
            Start(Link("https://maps.example/some/place"));
            Web.PageValues["pclVersion"] = "10";
            Web.FollowLink(Map);

            Web.FollowLink("https://mapsite.example/pokemongo/data/1");
            Web.FollowLink("https://mapsite.example/pokemongo/");
            Web.FollowLink("https://mapsite.example/pokego/");

            // With version 10 the site's pokemongo paths go to the launcher, while pokego still
            // loads in the web view.
            Assert.Equal(new[] { "https://mapsite.example/pokemongo/data/1", "https://mapsite.example/pokemongo/" }, Launcher.Opened);
            Assert.Equal("https://mapsite.example/pokego/", Web.Url);
        }

        [Fact]
        public void BackGoesBackThenAsksToPressAgainThenExits()
        {
            Start();
            Web.FollowLink(Map + "?x=2");

            Activity.OnBackPressed();
            // The first back goes back in the web view's history; the app asks for a second press
            // only when there is no history left.
            Assert.Equal(Map + "?init=1", Web.Url);
            Assert.Empty(Toast.Shown);

            Activity.OnBackPressed();
            Assert.Equal(new[] { "もう一度Backボタンを押下すると終了します。" }, Toast.Shown);
            Assert.False(Activity.IsFinishing);

            Activity.OnBackPressed();
            Assert.True(Activity.IsFinishing);
        }

        [Fact]
        public void BackAfterThreeSecondsAsksAgain()
        {
            Start();
            Activity.OnBackPressed();
            // 3.3 s is past the window for the second press, so the app warns again instead of
            // exiting.
            Thread.Sleep(3300);

            Activity.OnBackPressed();
            Assert.Equal(2, Toast.Shown.Count);
            Assert.False(Activity.IsFinishing);
        }

        [Fact]
        public void PauseAndResumeReachTheWebView()
        {
            Start();

            Activity.PerformPause();
            Assert.True(Web.Paused);

            Activity.PerformResume();
            Assert.False(Web.Paused);
        }
    }
}
