/*
 * Bridge object whose exported methods page scripts call through the WebView's Settings name to
 * keep OneSignal push tags in step with the page. Local tag state lives in MainPage.dicTags:
 * setGameTags updates it, and getGameTags serializes it and returns it by calling
 * Settings.onResult in the page. setGameTag sends or removes one tag directly and leaves dicTags
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Hardware.Camera2;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using CloudPokeMap.Droid;
using Java.Interop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OneSignalSDK.Xamarin;
using Xamarin.Forms;

namespace CloudPokeMap.Droid
{
    class JavaScriptHandler : Java.Lang.Object
    {
        readonly Android.Webkit.WebView webView;
        readonly Context context;

        public JavaScriptHandler(Android.Webkit.WebView webView, Context context)
        {
            this.webView = webView;
            this.context = context;

        }

        /// <summary>
        /// タグをセット
        /// </summary>
        [Export]
        [JavascriptInterface]
        public void setGameTags(string tags)
        {
            // Expects a JSON object of name to value; parsing fails on anything else.
            JObject obj = JObject.Parse(tags);
            Dictionary<string, object> mOneSignalTags = new Dictionary<string, object>();
            Dictionary<string, string> mpTags = ((MainPage)Xamarin.Forms.Application.Current.MainPage).dicTags;

            foreach (JToken tag in obj.AsJEnumerable())
            {
                JProperty property = (JProperty)tag;

                if (string.IsNullOrEmpty(property.Name))
                {
                    continue;
                }

                var tagValue = property.Value.ToString();
                // 新しくセットする値が空白でなければタグをセット
                if (!string.IsNullOrEmpty(tagValue))
                {
                    // Non-empty values are collected only when they are new or changed, then sent
                    // in one SendTags call. Empty values delete the tag both remotely and locally.
                    // Example: {"a":"1","b":""} with dicTags {a:"1", b:"x"} sends nothing, deletes
                    // b in OneSignal and removes b from dicTags.
                    if (!mpTags.ContainsKey(property.Name) || (tagValue != mpTags[property.Name]))
                    {
                        mOneSignalTags.Add(property.Name, tagValue);
                        mpTags[property.Name] = property.Value.ToString();
                    }
                }
                else
                {
                    // The remote delete is issued even when the name was never stored locally.
                    OneSignal.Default.DeleteTag(property.Name);
                    if (mpTags.ContainsKey(property.Name))
                    {
                        mpTags.Remove(property.Name);
                    }
                }
            }

            if (mOneSignalTags.Any())
            {
                OneSignal.Default.SendTags(mOneSignalTags);
            }
        }


        /// <summary>
        /// セットされてるタグを取得
        /// </summary>
        [Export]
        [JavascriptInterface]
        public async void getGameTags()
        {
            Dictionary<string, string> mpTags = ((MainPage)Xamarin.Forms.Application.Current.MainPage).dicTags;

            // The tags are read here, on the bridge thread that also runs setGameTags;
            // EvaluateJavascript has to run on the WebView's UI thread.
            var json = JsonConvert.SerializeObject(mpTags).Replace("\\", "\\\\").Replace("'", "\\'");
            // The escaping above keeps the JSON intact inside the single-quoted script literal; a
            // value it's reaches the page as it\'s. onResult receives that JSON plus "getGameTags"
            // as the request name.
            webView.Post(() =>
            {
                // jsにタグを返す
                webView.EvaluateJavascript("javascript:Settings.onResult('" + json + "','getGameTags');", null);
            });
        }


        [Export]
        [JavascriptInterface]
        public async void setGameTag(string gameUrl, int isPush)
        {
            // 1 sets the tag to "1", and any other number deletes it.
            if (isPush == 1)
            {
                await OneSignal.Default.SendTag(gameUrl, "1");
            }
            else
            {
                await OneSignal.Default.DeleteTag(gameUrl);
            }
        }
    }
}
