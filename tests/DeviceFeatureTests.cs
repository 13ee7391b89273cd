/*
 * Drives the map web view through its device-side hooks: the image long-press menu, page
 * downloads, the file chooser and the location prompt. Each test runs Host.Start, fires an event
 * on the native WebView or its renderer, and checks the download queue, toasts, files or
 * callbacks. The test object is itself handed to the app as the value and geolocation callback, so
 * the app's answers land in received in call order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static CloudPokeMap.Tests.Host;

namespace CloudPokeMap.Tests
{
    public class DeviceFeatureTests : IValueCallback, GeolocationPermissions.ICallback
    {
        readonly List<object> received = new List<object>();

        /// <summary>
        /// A cancelled pick arrives as null and is recorded as null; otherwise the value must hold
        /// exactly one Uri, or Single throws and the test fails.
        /// </summary>
        void IValueCallback.OnReceiveValue(Java.Lang.Object value) => received.Add(value?.ToArray<Android.Net.Uri>().Single().ToString());
        void GeolocationPermissions.ICallback.Invoke(string origin, bool allow, bool retain) => received.Add((origin, allow, retain));

        /// <summary>
        /// Resolves under the external storage directory that Start points at a new temporary
        /// folder, so each test begins with an empty Download folder.
        /// </summary>
        static string DownloadFolder => Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).Path;

        static ContextMenu LongPress(string image)
        {
            // The app reads the WebView's hit test result while it builds the menu, so it must be
            // set before CreateContextMenu runs.
            Web.Hit = new Android.Webkit.WebView.HitTestResult { Type = HitTestResult.ImageType, Extra = image };
            var menu = new ContextMenu();
            ((WebViewRenderer)MapView.renderer).CreateContextMenu(menu);
            return menu;
        }

        [Fact]
        public void SavingAnHttpsImageEnqueuesItsDownload()
        {
            Start();
            ContextCompat.Granted.Add(Android.Manifest.Permission.ReadMediaImages);

            var item = LongPress("https://mapsite.example/img/pin.png?v=2").Items.Single();
            Assert.Equal("Download (画像を保存)", item.Title);
            item.Click();

            var request = Downloads.Enqueued.Single();
            Assert.Equal("https://mapsite.example/img/pin.png?v=2", request.Uri.ToString());
            // The title is the last path segment without the query: pin.png?v=2 gives pin.png, and
            // the .png extension gives image/png.
            Assert.Equal("pin.png", request.Title);
            Assert.Equal("image/png", request.MimeType);
            Assert.Equal(Path.Combine(DownloadFolder, "pin.png"), request.Destination);
        }

        [Theory]
        [InlineData(13, Android.Manifest.Permission.ReadMediaImages)]
        [InlineData(12, Android.Manifest.Permission.WriteExternalStorage)]
        public void WithoutStoragePermissionTheAppAsksAndOffersNoItem(int release, string permission)
        {
            Start();
            // The release picks the permission: 13 needs ReadMediaImages and 12 needs
            // WriteExternalStorage. It is set after Start because Start resets it to 13.
            DeviceInfo.Version = new Version(release, 0);

            Assert.Empty(LongPress("https://mapsite.example/img/pin.png").Items);
            Assert.Contains(permission, ActivityCompat.Requested);
            Assert.Single(Toast.Shown);

            ContextCompat.Granted.Add(permission);
            Assert.Single(LongPress("https://mapsite.example/img/pin.png").Items);
        }

        [Fact]
        public void SavingADataImageWritesItsBytes()
        {
            Start();
            ContextCompat.Granted.Add(Android.Manifest.Permission.ReadMediaImages);

            // An empty base64 payload counts as a failure: one error toast and no file written.
            LongPress("data:image/png;base64,").Items.Single().Click();
            Assert.Equal(new[] { "画像保存に失敗しました" }, Toast.Shown);
            Assert.Empty(Directory.GetFiles(DownloadFolder));

            LongPress("data:image/png;base64," + Convert.ToBase64String(new byte[] { 137, 80, 78, 71 })).Items.Single().Click();
            Assert.Equal("画像保存に成功しました", Toast.Shown.Last());
            var file = Directory.GetFiles(DownloadFolder).Single();
            // The saved name is digits followed by .png, and the decoded bytes are written
            // unchanged.
            Assert.Matches(@"^\d+\.png$", Path.GetFileName(file));
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(file));
        }

        [Fact]
        public void PageDownloadsOverHttpsAreEnqueued()
        {
            Start();
            // The http download is dropped and only the https one is queued, its title again
            // stripped of the query.
            Web.DownloadListener.OnDownloadStart("http://mapsite.example/files/map.pdf", "agent", "", "application/pdf", 10);
            Web.DownloadListener.OnDownloadStart("https://mapsite.example/files/map.pdf?s=1", "agent", "", "application/pdf", 10);

            var request = Downloads.Enqueued.Single();
            Assert.Equal("map.pdf", request.Title);
            Assert.Equal("application/pdf", request.MimeType);
        }

        [Fact]
        public void FileChooserHandsThePickedImageToThePageOnce()
        {
            var activity = Start();
            // The app starts a chooser with request code 1 around an image picker that also offers
            // the camera.
            Assert.True(Web.WebChromeClient.OnShowFileChooser(Web, this, null));

            var (chooser, requestCode) = activity.Started.Single();
            var picker = (Intent)chooser.Extras[Intent.ExtraIntent];
            Assert.Equal(1, requestCode);
            Assert.Equal((Intent.ActionGetContent, "image/*"), (picker.Action, picker.Type));
            Assert.Equal(Android.Provider.MediaStore.ActionImageCapture, ((Intent)((Android.OS.IParcelable[])picker.Extras[Intent.ExtraInitialIntents]).Single()).Action);

            activity.PerformActivityResult(1, Result.Canceled, null);
            Assert.Equal(new object[] { null }, received);
            // A second chooser takes the picked result; the repeated Ok result adds nothing, so
            // the page receives the image once.
            Web.WebChromeClient.OnShowFileChooser(Web, this, null);
            var picked = new Intent { Data = Android.Net.Uri.Parse("content://media/images/7") };
            activity.PerformActivityResult(1, Result.Ok, picked);
            activity.PerformActivityResult(1, Result.Ok, picked);
            Assert.Equal(new object[] { null, "content://media/images/7" }, received);
        }

        [Fact]
        public void LocationPromptAsksTheUser()
        {
            Start();
            Web.WebChromeClient.OnGeolocationPermissionsShowPrompt("https://mapsite.example", this);

            // The dialog names the asking origin and cannot be dismissed without a choice.
            Assert.Equal("https://mapsite.example に現在地の利用を許可しますか？", AlertDialog.Shown.Message);
            Assert.False(AlertDialog.Shown.Cancelable);
            AlertDialog.Shown.Click("許可");
            AlertDialog.Shown.Click("許可しない");
            // Allow grants and remembers the origin; refuse denies and does not remember it, as
            // the retain flag shows.
            Assert.Equal(new object[] { ("https://mapsite.example", true, true), ("https://mapsite.example", false, false) }, received);
        }
    }
}
