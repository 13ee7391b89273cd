/*
 * Exercises the News and Settings tabs. Selecting tab 1 makes the app fetch the RSS feed named by
 * RSS_URL into the list view, and tab 2 shows switches bound to the device's push tags. The
 * Settings JavaScript interface is called as the page would call it, and results are read from
 * OneSignal.Default.Tags, the page's dicTags and the scripts evaluated in the web view. Feed
 * loading runs in the background, so those tests poll with Until.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;
using OneSignalSDK.Xamarin;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Forms;
using Xunit;
using static CloudPokeMap.Tests.Host;

namespace CloudPokeMap.Tests
{
    public class FeedAndSettingsTests
    {
        /// <summary>
        /// Read afresh on every use, so each check sees the list that the view holds at that
        /// moment.
        /// </summary>
        static IList<RssModel> Items => (IList<RssModel>)Screen.FindByName<SfListView>("listView").ItemsSource;

        [Fact]
        public void FeedTabListsTheFeedRefreshesAndOpensItems()
        {
            Start();
            Tabs.SelectedIndex = 1;
            Until(() => Items.Count == 2);

            var first = Items[0];
            Assert.Equal("Raid day this weekend", first.Title);
            Assert.Equal("https://mapsite.example/pokemongo/news/1", first.Link);
            Assert.Equal("https://mapsite.example/img/news1.png", first.Thumbnail);
            // The feed time is shown in local time as M/d H:mm, so the expected text is built the
            // same way and passes in any time zone.
            Assert.Equal(new DateTimeOffset(2026, 12, 13, 10, 5, 0, TimeSpan.Zero).LocalDateTime.ToString("M/d H:mm"), first.Created);

            var pullToRefresh = Screen.FindByName<SfPullToRefresh>("pullToRefresh");
            pullToRefresh.Pull();
            Until(() => !pullToRefresh.IsRefreshing);
            // A refresh replaces the two items rather than appending to them, so the count stays
            // 2.
            Assert.Equal(2, Items.Count);

            Screen.FindByName<SfListView>("listView").Tap(Items[1]);
            Assert.Equal("https://mapsite.example/pokemongo/news/2", Web.Url);
            Assert.Equal(0, Tabs.SelectedIndex);
        }

        [Theory]
        [InlineData("http://127.0.0.1:1/feed.xml")]
        [InlineData(null)]
        public void UnreachableFeedOrOneThatIsNotRssShowsNetworkError(string feed)
        {
            Start();
            // Set after Start, which resets RSS_URL. Null instead points at a path that the test
            // server answers with HTML, while loopback port 1 gives no feed.
            Environment.SetEnvironmentVariable("RSS_URL", feed ?? Host.Feed + "page.html");
            Tabs.SelectedIndex = 1;

            Until(() => Toast.Shown.Contains("Network Error."));
            Assert.Empty(Items);
        }

        [Fact]
        public void SettingsTabShowsAndChangesTheTags()
        {
            OneSignal.Default.Tags.Clear();
            OneSignal.Default.Tags["pokemongo"] = "1";
            OneSignal.Default.Tags["talk"] = "0";
            OneSignal.Default.Tags["token"] = "device-42";
            // keepTags leaves the tags set above in place, as the push server would hold them.
            Start(keepTags: true);
            Tabs.SelectedIndex = 2;

            Assert.True(Screen.FindByName<SwitchCell>("pushNewinfoJa").On);
            Assert.False(Screen.FindByName<SwitchCell>("pushNewinfoEn").On);
            Assert.False(Screen.FindByName<SwitchCell>("pushTalk").On);
            Assert.Equal("device-42", Screen.FindByName<TextCell>("token").Detail);

            Screen.FindByName<SwitchCell>("pushAutoraid").On = true;
            Screen.FindByName<SwitchCell>("pushNewinfoJa").On = false;
            // Each switch writes its own tag at once: turning one on sends autoraid = 1, and
            // turning one off deletes pokemongo rather than sending 0.
            Assert.Equal("1", OneSignal.Default.Tags["autoraid"]);
            Assert.False(OneSignal.Default.Tags.ContainsKey("pokemongo"));

            // A second Start reads the tags back, so the switches show the changed values.
            Start(keepTags: true);
            Tabs.SelectedIndex = 2;
            Assert.True(Screen.FindByName<SwitchCell>("pushAutoraid").On);
            Assert.False(Screen.FindByName<SwitchCell>("pushNewinfoJa").On);
        }

        [Fact]
        public void SetGameTagsSendsOnlyChangesAndDeletesEmptyValues()
        {
            Start();
            Web.CallJavascriptInterface("Settings", "setGameTags", "{\"a\":\"1\",\"b\":\"2\"}");
            Assert.Equal(new Dictionary<string, object> { ["a"] = "1", ["b"] = "2" }, OneSignal.Default.Tags);

            // The server loses a; the page's unchanged a is not sent again, b is deleted, c is new.
            OneSignal.Default.Tags.Remove("a");
            Web.CallJavascriptInterface("Settings", "setGameTags", "{\"a\":\"1\",\"b\":\"\",\"c\":\"3\"}");
            Assert.Equal(new Dictionary<string, object> { ["c"] = "3" }, OneSignal.Default.Tags);
            // dicTags keeps the page's last values, with emptied keys removed. The app compares
            // against it rather than the server, which is why a is not resent.
            Assert.Equal(new Dictionary<string, string> { ["a"] = "1", ["c"] = "3" }, Screen.dicTags);
        }

        [Fact]
        public void GetGameTagsAnswersThePageWithEscapedJson()
        {
            Start();
            Screen.dicTags["it's"] = "a\\b";

            Web.CallJavascriptInterface("Settings", "getGameTags");

            // Trace: a\b becomes a\\b in the JSON. Every backslash is then doubled again, and the
            // quote in it's is escaped as \' for the single-quoted script string.
            Assert.Equal("javascript:Settings.onResult('{\"it\\'s\":\"a\\\\\\\\b\"}','getGameTags');", Web.Evaluated.Last());
        }

        [Fact]
        public void SetGameTagSendsOneAndDeletesOtherwise()
        {
            Start();
            Web.CallJavascriptInterface("Settings", "setGameTag", "https://mapsite.example/game", 1);
            Assert.Equal("1", OneSignal.Default.Tags["https://mapsite.example/game"]);

            // A value of 0 deletes the tag, leaving the server with none.
            Web.CallJavascriptInterface("Settings", "setGameTag", "https://mapsite.example/game", 0);
            Assert.Empty(OneSignal.Default.Tags);
        }
    }
}
