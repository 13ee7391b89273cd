/*
 * Shows a web map inside a three-tab page, alongside a feed list and a settings tab for
 * push-notification topics. Push tags are read from OneSignal into dicTags when the page is built.
 * Each switch handler keeps dicTags in step, and the switches are set from dicTags whenever tab 2
 * is selected. The web view's navigation events read a version value from the loaded page once,
 * and that value decides which links go to the device launcher instead of loading in place. Feed
 * items and SetMap both load a URL into the map and return to tab 0.
 */
using OneSignalSDK.Xamarin;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CloudPokeMap.Services;
using System.Timers;
using CloudPokeMap.Resources;
using Xamarin.Essentials;

namespace CloudPokeMap
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Local copy of the OneSignal tags, mapping each key to a string value; a topic counts as
        /// on only when its value is exactly "1", which is what the switch handlers write.
        /// </summary>
        public Dictionary<string, string> dicTags = new Dictionary<string, string>();
        string baseUrl = "https://mapsite.example/";

        bool isToast = false;

        public MainPage(string url)
        {
            InitializeComponent();

            // This call is not awaited, so the tags arrive later; dicTags may still be empty at
            // first, but the settings tab reads it again each time it is selected.
            GetTags() ;

            rssTab.Title = AppResources.Rss;
            settingTab.Title = AppResources.Settings;
            minpokeTab.Title = AppResources.Minpoke;
            pushNewinfoJa.Text = AppResources.PushNewInfoJa;
            pushNewinfoEn.Text = AppResources.PushNewInfoEn;
            pushAutoraid.Text = AppResources.PushAutoRaid;
            pushTalk.Text = AppResources.PushTalk;
            Setting1.Title = AppResources.Setting1;
            Setting2.Title = AppResources.Setting2;

            // An empty url opens the default map page with init=1; any other value is loaded as
            // given.
            mapView.Source = url == String.Empty ? baseUrl + "pokemongo/map?init=1" : url;
        }

        public void SetMap(string url)
        {
            mapView.Source = url;
            tabView.SelectedIndex = 0;
        }

        public async void GetTags()
        {
            try
            {
                // Only a NullReferenceException is caught, and it leaves dicTags unchanged; any
                // other exception escapes this async void method.
                var tags = await OneSignal.Default.GetTags();
                TagsReceived(tags) ;
            }
            catch (NullReferenceException) { }
        }

        protected override bool OnBackButtonPressed()
        {
            if (mapView.CanGoBack)
            {
                mapView.GoBack();
            }
            else
            {
                // With no web history left, two Back presses within 3 seconds exit the app; the
                // first press only shows a toast and sets the flag.
                if (!isToast)
                {
                    isToast = true;
                    DependencyService.Get<IToastService>().Show("もう一度Backボタンを押下すると終了します。");

                    // The timer runs on a background thread, clears the flag after 3000 ms and
                    // stops itself, so each first press starts a new one-shot timer.
                    var timer = new System.Timers.Timer(3000);
                    timer.Elapsed += (sender, e) =>
                    {
                        isToast = false;
                        timer.Stop();
                    };
                    timer.Start();
                }
                else
                {
                    DependencyService.Get<IApplicationService>().Exit();
                }
            }

            // Returning true always stops the default back handling, so the app exits only through
            // the application service.
            return true;
        }

        string pclVersion;
        private void mapView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // pclVersion is read once per page: after the first map page loads, it holds either
            // the page's integer value or "1" when the script result is not an integer, so later
            // navigations skip this block.
            if (string.IsNullOrEmpty(pclVersion))
            {
                var url = e.Url.ToLower();
                if (url.StartsWith($"{baseUrl}pokemongo/map") || url.StartsWith($"{baseUrl}pokego/map"))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        pclVersion = await mapView.EvaluateJavaScriptAsync("pclVersion");
                        // A reported value of "10" also selects tab 1; any other integer is kept
                        // without changing tabs.
                        if (!int.TryParse(pclVersion, out _))
                            pclVersion = "1";
                        else if (pclVersion == "10")
                            tabView.SelectedIndex = 1;
                    });
                }
            }
        }

        private void TagsReceived(Dictionary<string, object> tags)
        {
            if (tags == null) return;
            foreach (var tag in tags)
            {
                // Values are stored with ToString and overwrite existing keys.
                dicTags[tag.Key] = tag.Value.ToString();
            }
        }

        private async void mapView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            var url = e.Url.ToLower();
            // && binds tighter than ||, so data pages and the site root go to the launcher only
            // when pclVersion is "10". LINE, Twitter intent and Google Maps links go to the
            // launcher at any version. Matching uses the lower-cased URL, but the launcher
            // receives the original.
            if (pclVersion == "10" && 
                (url.StartsWith($"{baseUrl}pokemongo/data/") ||
                url == $"{baseUrl}pokemongo/") ||
                (url.StartsWith("https://line.me/") ||
                url.StartsWith("https://twitter.com/intent/") ||
                url.StartsWith("https://www.google.com/maps")))
            {
                // OSアプリによっては非サポートなので判定
                if (await Launcher.CanOpenAsync(url))
                    await Launcher.OpenAsync(e.Url);

                // The navigation is cancelled even when the launcher cannot open the URL.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Pause and Resume only pass the call on to the web view.
        /// </summary>
        public void Pause()
        {
            mapView.Pause();
        }

        public void Resume()
        {
            mapView.Resume();
        }

        /// <summary>
        /// All four switch handlers work the same way: on sends the tag with value "1" and records
        /// it in dicTags, and off deletes the tag both remotely and locally.
        /// </summary>
        private void pushNewinfoJa_OnChanged(object sender, ToggledEventArgs e)
        {
            if (e.Value == true)
            {
                OneSignal.Default.SendTag("pokemongo", "1");
                dicTags["pokemongo"] = "1";
            }
            else
            {
                OneSignal.Default.DeleteTag("pokemongo");
                if(dicTags.ContainsKey("pokemongo"))
                    dicTags.Remove("pokemongo");
            }
        }

        private void pushNewinfoEn_OnChanged(object sender, ToggledEventArgs e)
        {
            if (e.Value == true)
            {
                OneSignal.Default.SendTag("pokego", "1");
                dicTags["pokego"] = "1";
            }
            else
            {
                OneSignal.Default.DeleteTag("pokego");
                if (dicTags.ContainsKey("pokego"))
                    dicTags.Remove("pokego");
            }
        }

        private void pushAutoraid_OnChanged(object sender, ToggledEventArgs e)
        {
            if (e.Value == true)
            {
                OneSignal.Default.SendTag("autoraid", "1");
                dicTags["autoraid"] = "1";
            }
            else
            {
                OneSignal.Default.DeleteTag("autoraid");
                if (dicTags.ContainsKey("autoraid"))
                    dicTags.Remove("autoraid");
            }
        }

        private void pushTalk_OnChanged(object sender, ToggledEventArgs e)
        {
            if (e.Value == true)
            {
                OneSignal.Default.SendTag("talk", "1");
                dicTags["talk"] = "1";
            }
            else
            {
                OneSignal.Default.DeleteTag("talk");
                if (dicTags.ContainsKey("talk"))
                    dicTags.Remove("talk");
            }
        }

        private void SfTabView_SelectionChanged(object sender, Syncfusion.XForms.TabView.SelectionChangedEventArgs e)
        {
            // Swiping between tabs is off on tab 0 and on for tabs 1 and 2.
            if (e.Index == 0)
                tabView.EnableSwiping = false;

            if (e.Index == 1)
            {
                tabView.EnableSwiping = true;

                // The view model is created and loaded only on the first visit to tab 1, and
                // Update is not awaited; later visits keep the existing BindingContext without
                // refreshing it.
                if (BindingContext == null)
                {
                    var viewModel = new MainPageViewModel();
                    BindingContext = viewModel;
                    viewModel.Update();
                }
            }
            else if (e.Index == 2)
            {
                tabView.EnableSwiping = true;

                pushNewinfoJa.On = dicTags.ContainsKey("pokemongo") && dicTags["pokemongo"] == "1";
                pushNewinfoEn.On = dicTags.ContainsKey("pokego") && dicTags["pokego"] == "1";
                pushAutoraid.On = dicTags.ContainsKey("autoraid") && dicTags["autoraid"] == "1";
                pushTalk.On = dicTags.ContainsKey("talk") && dicTags["talk"] == "1";

                // The token is shown only if such a tag was fetched; otherwise the previous Detail
                // stays.
                if (dicTags.ContainsKey("token"))
                {
                    token.Detail = dicTags["token"];
                }
            }
        }

        private void listView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // The tapped item's Link is loaded into the map and tab 0 is selected, the same steps
            // as SetMap.
            var rss = e.ItemData as RssModel;
            mapView.Source = rss.Link;
            tabView.SelectedIndex = 0;
        }

        private async void pullToRefresh_Refreshing(object sender, EventArgs e)
        {
            // The spinner stays until Update has finished; pulling before the feed tab has been
            // visited finds no view model.
            pullToRefresh.IsRefreshing = true;
            var viewModel = BindingContext as MainPageViewModel;
            await viewModel.Update();
            pullToRefresh.IsRefreshing = false;
        }
    }
}
