/*
 * Acts as the device and runs the app for the tests. Start clears the shared records (toasts,
 * permission requests and grants, downloads, launches, the Android release and, by default, the
 * push tags), then builds MainActivity with an intent and calls PerformCreate. The other members
 * read the live screen through Application.Current. Because all of this is static, the assembly
 * turns off parallel test runs.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using CloudPokeMap.Droid;
using OneSignalSDK.Xamarin;
using Syncfusion.XForms.TabView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CloudPokeMap.Tests
{
    /// <summary>Plays the stand-in device: starts MainActivity as Android does and reads the screen.</summary>
    static class Host
    {
        /// <summary>
        /// Started once, when Host is first used, and shared by every test.
        /// </summary>
        public static readonly string Feed = Serve();

        public static MainActivity Activity { get; private set; }
        public static MainPage Screen => (MainPage)Xamarin.Forms.Application.Current.MainPage;
        public static CustomWebView MapView => Screen.FindByName<CustomWebView>("mapView");
        public static Android.Webkit.WebView Web => ((WebViewRenderer)MapView.renderer).Control;
        public static SfTabView Tabs => Screen.FindByName<SfTabView>("tabView");
        public static DownloadManager Downloads => (DownloadManager)Android.App.Application.Context.GetSystemService(Context.DownloadService);

        public static Intent Link(string url) => new Intent(Intent.ActionView) { Data = Android.Net.Uri.Parse(url) };

        /// <summary>A fresh device (the push server keeps its tags unless told) started from the intent.</summary>
        public static MainActivity Start(Intent intent = null, bool keepTags = false)
        {
            Environment.SetEnvironmentVariable("RSS_URL", Feed + "feed.xml");
            // A new temporary folder on each Start, so files saved by one test never show up in
            // another.
            Android.OS.Environment.ExternalStorageDirectory = new Java.IO.File(Directory.CreateTempSubdirectory().FullName);
            Toast.Shown.Clear();
            ActivityCompat.Requested.Clear();
            ContextCompat.Granted.Clear();
            Downloads.Enqueued.Clear();
            Launcher.Opened.Clear();
            DeviceInfo.Version = new Version(13, 0);
            if (!keepTags)
                OneSignal.Default.Tags.Clear();
            Activity = new MainActivity { Intent = intent ?? new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher) };
            Activity.PerformCreate(null);
            return Activity;
        }

        public static void Until(Func<bool> condition)
        {
            // Polls up to 100 times, 50 ms apart (about five seconds), then checks once more, so a
            // condition that is still false fails the test.
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary>Serves the sample feed at /feed.xml, and a page that is not RSS elsewhere, on 127.0.0.1.</summary>
        static string Serve()
        {
            // Port 0 lets the system pick a free port; the probe is stopped so that HttpListener
            // can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var prefix = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            // A background thread, so its endless loop does not keep the test process alive.
            new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    // feed.xml comes from the test output folder; every other path gets an HTML
                    // page, used to test a feed that is not RSS.
                    var body = context.Request.Url.AbsolutePath == "/feed.xml"
                        ? File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "feed.xml"))
                        : "<html>not a feed</html>"u8.ToArray();
                    context.Response.OutputStream.Write(body);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return prefix;
        }
    }
}
