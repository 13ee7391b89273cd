// Stand-in for Android.Webkit: a web view that keeps its history, the page's script values and its
// JavaScript interfaces, and by which the host plays the page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Microsoft.AspNetCore.StaticFiles;

namespace Android.Webkit
{
    public enum HitTestResult { UnknownType = 0, ImageType = 5, SrcImageAnchorType = 8 }

    public class WebView : Android.Views.View
    {
        readonly List<string> history = new List<string>();
        readonly Dictionary<string, Java.Lang.Object> interfaces = new Dictionary<string, Java.Lang.Object>();
        WebViewClient client = new WebViewClient();

        public WebView(Context context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url => history.LastOrDefault();
        public bool Paused { get; private set; }
        public WebChromeClient WebChromeClient { get; private set; }
        public IDownloadListener DownloadListener { get; private set; }

        /// <summary>Host side: what lies under the user's finger on the page.</summary>
        public HitTestResult Hit { get; set; }

        /// <summary>Host side: the page's script values, as the JSON that evaluating them gives.</summary>
        public Dictionary<string, string> PageValues { get; } = new Dictionary<string, string>();

        /// <summary>Host side: every script evaluated on the page.</summary>
        public List<string> Evaluated { get; } = new List<string>();

        public void SetWebViewClient(WebViewClient webViewClient) => client = webViewClient;
        public void SetWebChromeClient(WebChromeClient webChromeClient) => WebChromeClient = webChromeClient;
        public void SetDownloadListener(IDownloadListener listener) => DownloadListener = listener;
        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => interfaces[interfaceName] = obj;
        public HitTestResult GetHitTestResult() => Hit;
        public void OnPause() => Paused = true;
        public void OnResume() => Paused = false;

        public bool Post(Action action)
        {
            // This stub runs the action at once and reports it as queued; Android runs it later on
            // the UI thread.
            action();
            return true;
        }

        public void LoadUrl(string url)
        {
            // This stub fetches nothing: it adds the URL to the history and calls OnPageFinished
            // at once, where Android loads the page asynchronously.
            history.Add(url);
            client.OnPageFinished(this, url);
        }

        public bool CanGoBack() => history.Count > 1;

        public void GoBack()
        {
            // This stub throws on an empty history; Android's GoBack does nothing when there is no
            // page to go back to.
            history.RemoveAt(history.Count - 1);
            client.OnPageFinished(this, Url);
        }

        /// <summary>An unknown value evaluates to "null", as undefined does on Android.</summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            Evaluated.Add(script);
            // This stub runs the callback at once on the caller, where Android delivers the result
            // later on the UI thread.
            resultCallback?.OnReceiveValue(PageValues.TryGetValue(script, out var value) ? value : "null");
        }

        /// <summary>Host side: the user follows a link in the page.</summary>
        public void FollowLink(string url)
        {
            if (!client.ShouldOverrideUrlLoading(this, url))
                LoadUrl(url);
        }

        /// <summary>Host side: the page's script calls a [JavascriptInterface] method of an added interface.</summary>
        public void CallJavascriptInterface(string interfaceName, string method, params object[] args)
        {
            var target = interfaces[interfaceName];
            target.GetType().GetMethods()
                .Single(m => m.Name == method && m.IsDefined(typeof(JavascriptInterfaceAttribute)))
                .Invoke(target, args);
        }

        public class HitTestResult : Java.Lang.Object
        {
            public Android.Webkit.HitTestResult Type { get; set; }
            public string Extra { get; set; }
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public string UserAgentString { get; set; }
        public bool GeolocationEnabled { get; private set; }
        public bool SupportMultipleWindows { get; private set; }

        public void SetGeolocationEnabled(bool flag) => GeolocationEnabled = flag;
        public void SetSupportMultipleWindows(bool support) => SupportMultipleWindows = support;
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;
        public virtual void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback) { }

        public abstract class FileChooserParams : Java.Lang.Object
        {
            /// <summary>The picked file of a successful result, else null.</summary>
            public static Android.Net.Uri[] ParseResult(int resultCode, Intent data) =>
                resultCode == (int)Android.App.Result.Ok && data?.Data != null ? new[] { data.Data } : null;
        }
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IDownloadListener
    {
        void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength);
    }

    public static class GeolocationPermissions
    {
        public interface ICallback
        {
            void Invoke(string origin, bool allow, bool retain);
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class JavascriptInterfaceAttribute : Attribute { }

    public class MimeTypeMap : Java.Lang.Object
    {
        static readonly FileExtensionContentTypeProvider types = new FileExtensionContentTypeProvider();

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        /// <summary>The extension of the URL's last segment, without query or fragment; "" where there is none.</summary>
        public static string GetFileExtensionFromUrl(string url)
        {
            var name = url.Split('#', '?')[0].Split('/').Last();
            var dot = name.LastIndexOf('.');
            return dot < 0 ? "" : name.Substring(dot + 1);
        }

        /// <summary>
        /// This stub takes the answer from ASP.NET Core's content type table, not from Android's
        /// own.
        /// </summary>
        public string GetMimeTypeFromExtension(string extension) =>
            types.Mappings.TryGetValue("." + extension, out var type) ? type : null;
    }
}
