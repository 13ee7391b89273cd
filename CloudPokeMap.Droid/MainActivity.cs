/*
 * Single-task launcher activity that hosts the Forms app. It passes a launch link's URL to App on
 * creation and sends later view links to MainPage.SetMap. At start it requests location
 * permission, and it completes web file-chooser requests by giving the result to the callback that
 * CustomWebChromeClient stored in mUploadMessage.
 */
using System;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Webkit;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using CloudPokeMap;
using CloudPokeMap.Droid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace CloudPokeMap.Droid
{
    /// <summary>
    /// With SingleTask, a link opened while the app runs goes to this instance's OnNewIntent
    /// instead of creating a new activity. Rotation and screen-size changes do not recreate it.
    /// </summary>
    [Activity(MainLauncher = true, LaunchMode = Android.Content.PM.LaunchMode.SingleTask, ConfigurationChanges = (ConfigChanges.ScreenSize | ConfigChanges.Orientation), Exported = true)]
    [IntentFilter(new[] { Intent.ActionMain }, Categories = new[] { Intent.CategoryLauncher })]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataHost = "maps.example", DataScheme = "https")]

    public class MainActivity : FormsAppCompatActivity
    {
        App _app;
        // The request code by which CustomWebChromeClient starts the file chooser.
        internal const int FileChooserRequestCode = 1;
        const int RequestLocationId = 0;
        readonly string[] PermissionsLocation =
        {
          Manifest.Permission.AccessCoarseLocation ,
          Manifest.Permission.AccessFineLocation
        };
        // Pending file-chooser callback, set by CustomWebChromeClient; null while no chooser
        // result is awaited.
        public IValueCallback mUploadMessage;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);
            // Appにpath渡す
            string path = string.Empty;

            // intentから情報を受け渡す
            var intent = Intent;
            // The launch intent's data URI becomes the start path; it stays empty when the intent
            // carries no data.
            if (intent != null)
            {
                path = intent.Data?.ToString() ?? string.Empty;

            }

            // Forms must be initialized before App is constructed and loaded.
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            _app = new App(path);
            LoadApplication(_app);


            // 位置情報を利用するので、権限リクエストする。
            ActivityCompat.RequestPermissions(
               this, PermissionsLocation, RequestLocationId);
        }

        // Only view intents that carry data navigate the map; other intents are ignored.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            if (intent.Action == Intent.ActionView && !string.IsNullOrEmpty(intent.DataString))
            {
                (Xamarin.Forms.Application.Current.MainPage as MainPage).SetMap(intent.DataString);
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == FileChooserRequestCode)
            {
                // The callback gets the picked file, or null when the chooser was dismissed. It is
                // cleared afterwards so one callback never receives two results.
                if (null == mUploadMessage)
                {
                    return;
                }
                mUploadMessage.OnReceiveValue(WebChromeClient.FileChooserParams.ParseResult((int)resultCode, data));
                mUploadMessage = null;
                return;
            }
            // Other request codes fall through to the base class.
            base.OnActivityResult(requestCode, resultCode, data);
        }
    }
}
