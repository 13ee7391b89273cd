// Stand-in for Mono.Android and AndroidX.Core: the members this app calls, and the host-side
// members by which the example and the tests play the device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string ReadMediaImages = "android.permission.READ_MEDIA_IMAGES";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataHost { get; set; }
        public string DataScheme { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }

        /// <summary>Host side: the activities started for a result.</summary>
        public List<(Intent Intent, int RequestCode)> Started { get; } = new List<(Intent, int)>();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        protected virtual void OnPause() { }
        protected virtual void OnResume() { }

        public virtual void OnBackPressed() => Finish();

        /// <summary>
        /// This stub only records the intent and request code and starts nothing, so
        /// OnActivityResult runs only when the host calls PerformActivityResult; Android launches
        /// the activity and delivers its result.
        /// </summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode) => Started.Add((intent, requestCode));

        /// <summary>
        /// This stub only sets IsFinishing; Android then also pauses, stops and destroys the
        /// activity.
        /// </summary>
        public void Finish() => IsFinishing = true;

        // Host side: the system's calls into the activity.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        public void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
        public void PerformPause() => OnPause();
        public void PerformResume() => OnResume();
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public enum DownloadVisibility { Visible = 0, VisibleNotifyCompleted = 1, Hidden = 2 }

    public class DownloadManager : Java.Lang.Object
    {
        internal static readonly DownloadManager Device = new DownloadManager();

        /// <summary>Host side: the requests enqueued on the device.</summary>
        public List<Request> Enqueued { get; } = new List<Request>();

        /// <summary>
        /// This stub records the request and downloads nothing, and the id it returns is the
        /// request's 1-based place in Enqueued; Android starts the download under an id of its own.
        /// </summary>
        public long Enqueue(Request request)
        {
            Enqueued.Add(request);
            return Enqueued.Count;
        }

        public class Request : Java.Lang.Object
        {
            public Request(Android.Net.Uri uri) { Uri = uri; }

            public Android.Net.Uri Uri { get; }
            public string MimeType { get; private set; }
            public string Description { get; private set; }
            public string Title { get; private set; }
            public bool ScanningAllowed { get; private set; }
            public DownloadVisibility NotificationVisibility { get; private set; }
            public string Destination { get; private set; }

            public Request SetMimeType(string mimeType) { MimeType = mimeType; return this; }
            public Request SetDescription(string description) { Description = description; return this; }
            public Request SetTitle(string title) { Title = title; return this; }
            public void AllowScanningByMediaScanner() => ScanningAllowed = true;
            public Request SetNotificationVisibility(DownloadVisibility visibility) { NotificationVisibility = visibility; return this; }

            public Request SetDestinationInExternalPublicDir(string dirType, string subPath)
            {
                Destination = Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(dirType).Path, subPath);
                return this;
            }
        }
    }

    public class AlertDialog : Java.Lang.Object
    {
        readonly Dictionary<string, EventHandler> buttons = new Dictionary<string, EventHandler>();

        /// <summary>Host side: the dialog on screen.</summary>
        public static AlertDialog Shown { get; private set; }
        public string Message { get; private set; }
        public bool Cancelable { get; private set; } = true;

        /// <summary>Host side: the user taps the button with this text.</summary>
        public void Click(string button) => buttons[button](this, EventArgs.Empty);

        public class Builder
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context) { }

            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler handler) { dialog.buttons[text] = handler; return this; }
            /// <summary>
            /// Both kinds of button share one table keyed by text, so a negative button with the
            /// same text as the positive one replaces it in this stub, while Android keeps both.
            /// </summary>
            public Builder SetNegativeButton(string text, EventHandler handler) { dialog.buttons[text] = handler; return this; }
            public Builder SetCancelable(bool cancelable) { dialog.Cancelable = cancelable; return this; }
            public AlertDialog Show() => Shown = dialog;
        }
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string DownloadService = "download";

        static XElement manifest;

        /// <summary>The app's manifest, shipped beside the app's assembly, read once.</summary>
        internal static XElement Manifest => manifest ??= XElement.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));

        public string PackageName => (string)Manifest.Attribute("package");
        public PackageManager PackageManager => new PackageManager();

        /// <summary>
        /// This stub gives null for any name but the download service, where Android returns the
        /// matching system service.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == DownloadService ? Android.App.DownloadManager.Device : null;
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraInitialIntents = "android.intent.extra.INITIAL_INTENTS";

        public Intent() { }

        public Intent(string action) { Action = action; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string DataString => Data?.ToString();
        public string Type { get; private set; }
        public List<string> Categories { get; } = new List<string>();
        public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent PutExtra(string name, IParcelable[] value) { Extras[name] = value; return this; }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Extras[ExtraIntent] = target;
            chooser.Extras[ExtraTitle] = title;
            return chooser;
        }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple, SingleTop, SingleTask, SingleInstance }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum Permission { Granted = 0, Denied = -1 }

    public class PackageManager : Java.Lang.Object
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        /// <summary>
        /// This stub ignores the package name and flags and reads the version code from the
        /// manifest file; Android throws NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags) =>
            new PackageInfo { VersionCode = (int)Context.Manifest.Attribute(android + "versionCode") };
    }

    public class PackageInfo : Java.Lang.Object
    {
        public int VersionCode { get; set; }
    }
}

namespace Android.OS
{
    public interface IParcelable { }

    public class Bundle : Java.Lang.Object { }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        /// <summary>The device's shared storage; the host may point it elsewhere.</summary>
        public static Java.IO.File ExternalStorageDirectory { get; set; } = new Java.IO.File(Path.Combine(Path.GetTempPath(), "android-storage"));

        /// <summary>
        /// This stub creates the directory, whereas Android only returns the path and leaves
        /// creating it to the caller.
        /// </summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var directory = new Java.IO.File(ExternalStorageDirectory, type);
            Directory.CreateDirectory(directory.Path);
            return directory;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string uri;

        Uri(string uri) { this.uri = uri; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        /// <summary>Null for a URI with no host, such as data:, as for Android's opaque URIs.</summary>
        public string LastPathSegment =>
            System.Uri.TryCreate(uri, UriKind.Absolute, out var parsed) && parsed.Host.Length > 0 && parsed.Segments.Length > 1
                ? System.Uri.UnescapeDataString(parsed.Segments[^1].TrimEnd('/'))
                : null;

        public override string ToString() => uri;
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>The stand-in's resource ids are final when compiled, so there is nothing to update.</summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android.Hardware.Camera2
{
    public class CameraManager : Java.Lang.Object { }
}

namespace Android.Util
{
    public enum Base64Flags { Default = 0 }

    public static class Base64
    {
        public static byte[] Decode(string str, Base64Flags flags) => Convert.FromBase64String(str);
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short, Long }

    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text) { this.text = text; }

        /// <summary>Host side: every toast shown, in order.</summary>
        public static List<string> Shown { get; } = new List<string>();

        /// <summary>
        /// This stub ignores the context and duration, and Show only adds the text to Shown;
        /// Android puts the toast on screen.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Shown.Add(text);
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        protected virtual void OnCreateContextMenu(IContextMenu menu) { }

        /// <summary>Host side: a long press builds the view's context menu.</summary>
        public void CreateContextMenu(IContextMenu menu) => OnCreateContextMenu(menu);
    }

    public interface IContextMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener);
    }

    public interface IMenuItemOnMenuItemClickListener
    {
        bool OnMenuItemClick(IMenuItem item);
    }

    /// <summary>Host side: the context menu that a long press shows.</summary>
    public class ContextMenu : IContextMenu
    {
        public List<Item> Items { get; } = new List<Item>();

        /// <summary>
        /// This stub ignores the group id and order, so items stay in the order added, while
        /// Android sorts a menu by order.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new Item { ItemId = itemId, Title = title };
            Items.Add(item);
            return item;
        }

        public class Item : IMenuItem
        {
            IMenuItemOnMenuItemClickListener listener;

            public int ItemId { get; set; }
            public string Title { get; set; }

            public IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener)
            {
                listener = menuItemClickListener;
                return this;
            }

            /// <summary>Host side: the user chooses the item.</summary>
            public bool Click() => listener.OnMenuItemClick(this);
        }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>Host side: every permission the app has asked for.</summary>
        public static List<string> Requested { get; } = new List<string>();

        /// <summary>
        /// This stub only records the permissions: it shows no prompt, adds nothing to Granted and
        /// sends no result back, unlike Android.
        /// </summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) => Requested.AddRange(permissions);
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>Host side: the permissions the user has granted.</summary>
        public static HashSet<string> Granted { get; } = new HashSet<string>();

        /// <summary>
        /// This stub ignores the context and counts a permission as granted only while the host has
        /// put it in Granted.
        /// </summary>
        public static Permission CheckSelfPermission(Context context, string permission) =>
            Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
    }
}
