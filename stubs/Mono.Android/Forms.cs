// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init, the activity that loads the app, and
// the web view renderer. Forms itself is the real package.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>The activity that initialised Forms.</summary>
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new AndroidPlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>The stand-in device has one thread, so the main thread is the caller's.</summary>
        class AndroidPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => false;
            public string RuntimePlatform => Device.Android;
            public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
            /// <summary>
            /// This stub runs the action at once on the calling thread, where Xamarin.Forms on
            /// Android posts it to the main looper.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public Ticker CreateTicker() => throw new NotSupportedException();
            public string GetHash(string input) => throw new NotSupportedException();
            public string GetMD5Hash(string input) => throw new NotSupportedException();
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => throw new NotSupportedException();
            public Color GetNamedColor(string name) => throw new NotSupportedException();
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => throw new NotSupportedException();
            /// <summary>
            /// Timers throw in this stub; Xamarin.Forms on Android calls the callback each interval
            /// until it returns false.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
            public void QuitApplication() => throw new NotSupportedException();
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        /// <summary>Creates the renderer of each element of the main page that has one.</summary>
        protected void LoadApplication(Application application)
        {
            // This stub gives renderers only to web views, where the real LoadApplication sets the
            // application and renders the whole page.
            foreach (var element in application.MainPage.Descendants())
                if (Registrar.Registered.GetHandlerForObject<IRegisterable>(element, this) is WebViewRenderer renderer)
                    renderer.SetElement((WebView)element);
        }

        protected override void OnPause() => Application.Current.SendSleep();

        protected override void OnResume() => Application.Current.SendResume();

        public override void OnBackPressed()
        {
            if (!Application.Current.MainPage.SendBackButtonPressed())
                base.OnBackPressed();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    /// <summary>Loads the element's Source, each new Source and each link followed in the page through
    /// the element's Navigating (which may cancel) and then Navigated.</summary>
    public class WebViewRenderer : global::Android.Views.View, IRegisterable
    {
        readonly Context context;
        WebNavigationEvent navigationEvent;

        public WebViewRenderer(Context context) { this.context = context; }

        public global::Android.Webkit.WebView Control { get; private set; }
        public WebView Element { get; private set; }

        public void SetElement(WebView element)
        {
            var oldElement = Element;
            Element = element;
            Control = new global::Android.Webkit.WebView(context);
            Control.SetWebViewClient(new FormsWebViewClient(this));
            element.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName)
                    Load();
            };
            element.EvaluateJavaScriptRequested += EvaluateJavaScript;
            element.GoBackRequested += (sender, e) =>
            {
                navigationEvent = WebNavigationEvent.Back;
                Control.GoBack();
            };
            OnElementChanged(new ElementChangedEventArgs<WebView>(oldElement, element));
            Load();
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<WebView> e) { }

        void Load()
        {
            // This stub loads only a UrlWebViewSource and ignores an HtmlWebViewSource, which the
            // real renderer loads as HTML.
            if (Element.Source is UrlWebViewSource source && !SendNavigating(source.Url))
                Control.LoadUrl(source.Url);
        }

        bool SendNavigating(string url)
        {
            navigationEvent = WebNavigationEvent.NewPage;
            var args = new WebNavigatingEventArgs(navigationEvent, new UrlWebViewSource { Url = url }, url);
            ((IWebViewController)Element).SendNavigating(args);
            return args.Cancel;
        }

        Task<string> EvaluateJavaScript(string script)
        {
            var result = new JavascriptResult();
            Control.EvaluateJavascript(script, result);
            return result.Task;
        }

        class JavascriptResult : Java.Lang.Object, IValueCallback
        {
            readonly TaskCompletionSource<string> source = new TaskCompletionSource<string>();

            public Task<string> Task => source.Task;

            public void OnReceiveValue(Java.Lang.Object value) => source.TrySetResult(value?.ToString());
        }

        class FormsWebViewClient : WebViewClient
        {
            readonly WebViewRenderer renderer;

            public FormsWebViewClient(WebViewRenderer renderer) { this.renderer = renderer; }

            public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, string url) => renderer.SendNavigating(url);

            public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
            {
                var controller = (IWebViewController)renderer.Element;
                controller.CanGoBack = view.CanGoBack();
                // This stub reports every finished page as Success, where the real renderer can
                // also report a failure.
                controller.SendNavigated(new WebNavigatedEventArgs(renderer.navigationEvent, new UrlWebViewSource { Url = url }, url, WebNavigationResult.Success));
            }
        }
    }
}
