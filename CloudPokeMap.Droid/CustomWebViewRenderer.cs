/*
 * Connects the shared CustomWebView to an Android WebView. When an element attaches, the renderer
 * turns on JavaScript and geolocation, installs a chrome client for file picking and location
 * prompts, adds a download listener and a JavaScript bridge named Settings, and links itself to
 * the element so shared code can call Pause and Resume. Long-pressing an image adds a context-menu
 * item that saves it: a normal URL is queued with DownloadManager, and a base64 data URL is
 * decoded into a file in the public Downloads folder. The storage permission, chosen by Android
 * version, is checked before that item is offered.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using CloudPokeMap;
using CloudPokeMap.Droid;
using Java.IO;
using Java.Util.Regex;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Android.Webkit.WebView;

[assembly: ExportRenderer(typeof(CustomWebView), typeof(CustomWebViewRenderer))]
namespace CloudPokeMap.Droid
{
    /// <summary>
    /// Renders CustomWebView natively. It also listens for context-menu clicks on itself, and it is
    /// the object CustomWebView holds to reach the native control's lifecycle.
    /// </summary>
    public class CustomWebViewRenderer : WebViewRenderer, ICustomWebViewRenderer, IMenuItemOnMenuItemClickListener
    {
        /// <summary>
        /// Host context given by Forms. The "as MainActivity" casts below only yield an activity
        /// when the renderer runs inside MainActivity.
        /// </summary>
        readonly Context _context;

        public CustomWebViewRenderer(Context context) : base(context)
        {
            _context = context;
        }

        /// <summary>
        /// Configures the native control whenever the Forms element changes. It then moves the
        /// renderer back-reference from the old element to the new one, so a detached element no
        /// longer reaches this renderer.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                Control.Settings.JavaScriptEnabled = true;
                Control.Settings.SetGeolocationEnabled(true);
                CustomWebChromeClient customWebChromeClient = new CustomWebChromeClient(_context as MainActivity);
                Control.SetWebChromeClient(customWebChromeClient);
                // The platform http.agent string plus " pokemap/" and the package version code;
                // for version code 42 the agent ends in " pokemap/42".
                Control.Settings.UserAgentString = Java.Lang.JavaSystem.GetProperty("http.agent") + " pokemap/" + _context.PackageManager.GetPackageInfo(_context.PackageName, 0).VersionCode;
                // Page scripts reach JavaScriptHandler's exported methods through the global name
                // Settings.
                Control.AddJavascriptInterface(new JavaScriptHandler(Control, _context), "Settings");

                Control.SetDownloadListener(new CustomDownloadListener());

                Control.Settings.SetSupportMultipleWindows(false);

                if (e.OldElement != null)
                {
                    (e.OldElement as CustomWebView).renderer = null;
                }

                if (e.NewElement != null)
                {
                    (e.NewElement as CustomWebView).renderer = this;
                }
            }
        }

        /// <summary>
        /// Runs on long-press. If the needed permission is missing, it shows a toast, requests the
        /// permission and returns before adding any item, so the user must long-press again after
        /// granting.
        /// </summary>
        protected override void OnCreateContextMenu(IContextMenu menu)
        {
            base.OnCreateContextMenu(menu);

            // Android 13 and later check ReadMediaImages, and older versions check
            // WriteExternalStorage in the next branch. For any one version only one of the two
            // checks applies.
            if (IsUseExternalStorageAccess() == false && ContextCompat.CheckSelfPermission(_context, Android.Manifest.Permission.ReadMediaImages) != Android.Content.PM.Permission.Granted)
            {
                Toast.MakeText(_context, "Permission denied. 画像保存するにはストレージへの書き込み権限を許可してください。", ToastLength.Long).Show();
                ActivityCompat.RequestPermissions(_context as MainActivity, new string[] { Android.Manifest.Permission.ReadMediaImages }, 0);
                return;
            }
            if (IsUseExternalStorageAccess() == true && ContextCompat.CheckSelfPermission(_context, Android.Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted)
            {
                Toast.MakeText(_context, "WriteExternalStrage Permission denied. 画像保存するにはストレージへの書き込み権限を許可してください。", ToastLength.Long).Show();
                ActivityCompat.RequestPermissions(_context as MainActivity, new string[] { Android.Manifest.Permission.WriteExternalStorage }, 0);
                return;
            }


            // コンテキストメニュー用のファイルに関する処理
            var hitTestResult = Control.GetHitTestResult();
            // Only images, plain or inside a link, get the save item. Its id 0 is the case
            // OnMenuItemClick handles.
            if (hitTestResult.Type == Android.Webkit.HitTestResult.ImageType || hitTestResult.Type == Android.Webkit.HitTestResult.SrcImageAnchorType)
            {
                var item = menu.Add(0, 0, 0, "Download (画像を保存)");
                item.SetOnMenuItemClickListener(this);
            }
        }

        /// <summary>
        /// Major version 12 gives true (legacy write permission); 13 gives false (media read
        /// permission).
        /// </summary>
        private bool IsUseExternalStorageAccess()
        {
            // Android 13以上はExternalStorageのアクセス不可
            return DeviceInfo.Version.Major < 13;
        }

        /// <summary>
        /// Reads the hit test again at click time to get the image URL from Extra. Data URLs are
        /// decoded locally, and other URLs go to DownloadManager, which saves into public Downloads
        /// under the last path segment. Returning true marks the click as handled.
        /// </summary>
        public bool OnMenuItemClick(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // コンテキストメニュー画像ダウンロード
                case 0:
                    var result = Control.GetHitTestResult();
                    var url = result.Extra;
                    var uri = Android.Net.Uri.Parse(url);
                    var fileName = uri.LastPathSegment;

                    if (url.StartsWith("data:"))
                    {
                        // base64 -> Download.
                        downloadFileFromBase64(url);

                    }
                    else
                    {
                        var downloadRequest = new DownloadManager.Request(uri);
                        // The MIME type comes from the name's extension, so "a.png" gives "png"
                        // and then "image/png".
                        downloadRequest.SetMimeType(GetMimeTypeFromFileName(fileName));
                        downloadRequest.SetDescription("Downloading file...");
                        downloadRequest.SetTitle(fileName);
                        downloadRequest.AllowScanningByMediaScanner();
                        downloadRequest.SetNotificationVisibility(DownloadVisibility.VisibleNotifyCompleted);
                        downloadRequest.SetDestinationInExternalPublicDir(Android.OS.Environment.DirectoryDownloads, fileName);

                        var downloadManager = (DownloadManager)_context.GetSystemService(Context.DownloadService);
                        downloadManager.Enqueue(downloadRequest);
                    }
                    break;

                default:
                    break;
            }
            return true;
        }

        private string GetMimeTypeFromFileName(string fileName)
        {
            var mimeTypeMap = MimeTypeMap.Singleton;
            var extension = MimeTypeMap.GetFileExtensionFromUrl(fileName);
            return mimeTypeMap.GetMimeTypeFromExtension(extension);
        }

        /// <summary>
        /// Saves a data URL's payload to Downloads, named by the current epoch milliseconds plus
        /// the image subtype. An empty payload, or any exception while naming, decoding or writing,
        /// ends in the failure toast.
        /// </summary>
        private void downloadFileFromBase64(string base64String)
        {
            var strError = "画像保存に失敗しました";
            var content = parseBase64(base64String);

            if (content.Length <= 0)
            {
                showMessage(strError);
                return;
            }


            try
            {
                Pattern pattern = Pattern.Compile("\\/([^;]+);", RegexOptions.UnicodeCase | RegexOptions.Dotall | RegexOptions.Multiline);
                var format = parsePatternMatcher(pattern, base64String);
                // For "data:image/png;base64,..." the pattern matches "/png;", and dropping the
                // first and last characters leaves "png", so the name becomes "<millis>.png". With
                // no match, format is empty, Substring throws, and the catch shows the failure
                // message.
                var formatValue = format.Substring(1, format.Length - 2);

                var fileName = Java.Lang.JavaSystem.CurrentTimeMillis().ToString() + "." + formatValue;

                // ダウンロードディレクトリのファイルを指定
                File downloadPath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);
                File file = new File(downloadPath, fileName);

                // Decodes only the payload extracted by parseBase64, not the "data:...;base64,"
                // prefix.
                byte[] decodedString = Android.Util.Base64.Decode(content, Android.Util.Base64Flags.Default);
                //ファイル出力
                using (var fos = new FileOutputStream(file))
                {
                    fos.Write(decodedString);
                }
                showMessage("画像保存に成功しました");
            }
            catch (System.Exception)
            {
                showMessage(strError);
            }

        }

        /// <summary>
        /// Data64の文字列からデータ部分の文字列を切り抜く
        /// </summary>
        /// <param name="base64">base64</param>
        /// <returns></returns>
        private string parseBase64(string base64)
        {
            // The lookbehind starts the match just after "base64,", and with Dotall the .* runs to
            // the end of the input, so the whole payload is returned. Input without "base64,"
            // gives an empty string.
            Pattern pattern = Pattern.Compile("((?<=base64,).*\\s*)", RegexOptions.Dotall | RegexOptions.Multiline);
            return parsePatternMatcher(pattern, base64);
        }

        /// <summary>
        /// 文字列から任意の文字列を切り抜く
        /// </summary>
        /// <param name="pattern">Pattern->Compile()で生成した検索条件</param>
        /// <param name="input">処理対象の文字列</param>
        /// <returns></returns>
        private string parsePatternMatcher(Pattern pattern, string input)
        {
            try
            {
                Matcher matcher = pattern.Matcher(input);
                // Only the first match is returned. No match, or an exception while matching,
                // gives an empty string, which callers treat as failure.
                if (matcher.Find())
                {
                    return matcher.Group().ToString();
                }
                return "";
            }
            catch (System.Exception)
            {
                // 処理なし
            }
            return "";
        }

        void showMessage(string message)
        {
            Toast.MakeText(_context, message, ToastLength.Long).Show();
        }

        /// <summary>
        /// Pause and Resume pass lifecycle calls to the native WebView. Before the control exists
        /// they do nothing.
        /// </summary>
        public void Pause()
        {
            if (Control != null)
                Control.OnPause();
        }
        public void Resume()
        {
            if (Control != null)
                Control.OnResume();
        }
    }



    /// <summary>
    /// 下記はandroid WebViewでファイルダウンロード処理を実装する場合追記しているもの
    /// </summary>
    public class CustomDownloadListener : Java.Lang.Object, IDownloadListener
    {
        public void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength)
        {
            if (!url.StartsWith("https://"))
                return;

            var downloadRequest = new DownloadManager.Request(Android.Net.Uri.Parse(url));

            Context context = Android.App.Application.Context;
            var fileName = Android.Net.Uri.Parse(url).LastPathSegment;

            downloadRequest.SetMimeType(mimetype);
            downloadRequest.SetDescription("Downloading file...");
            downloadRequest.SetTitle(fileName);
            downloadRequest.AllowScanningByMediaScanner();
            downloadRequest.SetNotificationVisibility(DownloadVisibility.VisibleNotifyCompleted);
            downloadRequest.SetDestinationInExternalPublicDir(Android.OS.Environment.DirectoryDownloads, fileName);

            var downloadManager = (DownloadManager)context.GetSystemService(Context.DownloadService);
            downloadManager.Enqueue(downloadRequest);
        }
    }

    /// <summary>
    /// Chrome client that needs the hosting MainActivity for the file chooser, its result hand-off
    /// and the location dialog.
    /// </summary>
    public class CustomWebChromeClient : WebChromeClient
    {
        MainActivity activity;

        public CustomWebChromeClient(MainActivity context)
        {
            activity = context;
        }

        /// <summary>
        /// Stores the page's callback on the activity, which delivers the pick in OnActivityResult
        /// under FileChooserRequestCode. Returning true tells the WebView the request is being
        /// handled. The chooser lists openable image pickers, with camera capture added as an extra
        /// initial option.
        /// </summary>
        public override bool OnShowFileChooser(Android.Webkit.WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
        {
            activity.mUploadMessage = filePathCallback;
            var fileChooserIntent = new Intent(Intent.ActionGetContent);
            fileChooserIntent.AddCategory(Intent.CategoryOpenable);
            fileChooserIntent.SetType("image/*");
            var data = new Intent(MediaStore.ActionImageCapture);
            var intentArray = new System.Collections.Generic.List<IParcelable>();
            intentArray.Add(data);
            data.AddCategory("android.intent.action.CAMERA_BUTTON");
            fileChooserIntent.PutExtra(Intent.ExtraInitialIntents, intentArray.ToArray());
            activity.StartActivityForResult(Intent.CreateChooser(fileChooserIntent, "Choose image"), MainActivity.FileChooserRequestCode);
            return true;
        }

        /// <summary>
        /// The user's answer is passed with retain equal to allow, so a grant or a denial is
        /// remembered. Because the dialog is not cancelable, the callback always gets an answer.
        /// </summary>
        public override void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback)
        {
            // 位置情報の利用はページのオリジンを表示してユーザーに確認する
            new Android.App.AlertDialog.Builder(activity)
                .SetMessage(origin + " に現在地の利用を許可しますか？")
                .SetPositiveButton("許可", (sender, args) => callback.Invoke(origin, true, true))
                .SetNegativeButton("許可しない", (sender, args) => callback.Invoke(origin, false, false))
                .SetCancelable(false)
                .Show();
        }
    }
}
