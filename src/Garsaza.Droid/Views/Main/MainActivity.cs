/*
 * Hosts web content in a WebView and links it to MainViewModel. The view model supplies a
 * WebConfig whose URL and cookies the setter loads. The WebView client reports URL changes, status
 * codes and finished loads, and these become CurrentUrl, CurrentCookies, the status code command
 * and the end of the loading state. Push data can redirect the page on start. While the activity
 * is in the foreground, scanner broadcasts reach the page as a JavaScript event, and downloads go
 * through DownloadManager with the WebView's cookies.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Garsaza.Core.Extensions;
using Garsaza.Core.Models.Web;
using Garsaza.Core.Primitives;
using Garsaza.Core.Services.Interfaces;
using Garsaza.Core.Utilities.Interfaces;
using Garsaza.Core.Utilities.Primitives;
using Garsaza.Core.ViewModels.Main;
using Garsaza.Droid.Net;
using Garsaza.Droid.Utilities.Permissions;
using MvvmCross.Base;
using Newtonsoft.Json;
using System;
using System.Windows.Input;
using System.Net;
using System.Text.RegularExpressions;

namespace Garsaza.Droid.Views.Main
{
    [Activity(Theme = "@style/AppTheme", WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden)]
    public class MainActivity : BaseActivity<MainViewModel>, IDownloadListener
    {
        private readonly Lazy<ISecureValueStorage> _secureStorage = new LazyResolve<ISecureValueStorage>();

        private WebView _webView;
        private CustomWebViewClient _webViewClient;
        private CustomWebChromeClient _webChromeClient;
        private WebConfig _webConfig;
        private string _currentUrl;
        private MeferiScanReceiver _scanReceiver;

        /// <summary>
        /// CurrentUrl and CurrentCookies are bound OneWayToSource. These events are raised after
        /// each set so the binding pushes the new value to the view model.
        /// </summary>
        public event EventHandler CurrentUrlChanged;
        public event EventHandler CurrentCookiesChanged;

        protected override int ActivityLayoutId => Resource.Layout.MainView;

        public string CurrentUrl { get; set; }
        public string CurrentCookies { get; set; }
        public ICommand ProcessHttpStatusCodeCommand { get; set; }

        public WebConfig WebConfig
        {
            private get => _webConfig;
            // A config with no URL is only stored. A config with a URL loads at once, with its
            // cookies applied before the request.
            set
            {
                _webConfig = value;

                if (value?.Url == null)
                    return;

                LoadUrl(value.Url, value.Cookies);
            }
        }

        protected override void ApplyBindings()
        {
            Set.Bind(this).For(v => v.WebConfig).To(vm => vm.WebConfig).OneWay();
            Set.Bind(this).For(v => v.CurrentUrl).To(vm => vm.CurrentUrl).OneWayToSource();
            Set.Bind(this).For(v => v.CurrentCookies).To(vm => vm.CurrentCookies).OneWayToSource();
            Set.Bind(this).For(v => v.ProcessHttpStatusCodeCommand).To(vm => vm.ProcessHttpStatusCodeCommand).OneWay();
        }

        protected override void CreateView()
        {
            base.CreateView();
            // JavaScript and DOM storage are enabled for the page, and the JavaScript interface is
            // exposed to page scripts under the global name Android.
            _webView = FindViewById<WebView>(Resource.Id.web_view);
            _webView.Settings.JavaScriptEnabled = true;
            _webView.Settings.DomStorageEnabled = true;

            _webViewClient = new CustomWebViewClient();
            _webViewClient.UrlChanged += OnUrlChanged;
            _webViewClient.StatusCodeChanged += OnHttpStatusCodeReceived;
            _webViewClient.NavigationFinished += OnPageLoaded;
            _webView.SetWebViewClient(_webViewClient);

            _webChromeClient = new CustomWebChromeClient(StartActivityForResult);
            _webView.SetWebChromeClient(_webChromeClient);
            _webView.SetDownloadListener(this);
            _webView.AddJavascriptInterface(new JavaScriptInterface(this), "Android");

            // Camera, microphone and notification permissions are requested together. The push
            // token listener registers the device only if the token task succeeds.
            PermissionsManager.RequestPermission(this, PermissionType.Camera | PermissionType.Microphone | PermissionType.Notifications);
            Firebase.Messaging.FirebaseMessaging.Instance.GetToken().AddOnCompleteListener(new PushTokenListener());
        }

        protected override void OverridenBackAction()
        {
            // CurrentIndex 1 means a single page lies behind the current one. That case, a missing
            // history list, or no back entry all exit through the base action, so Back never
            // returns to the first page. From index 2 up, Back steps the WebView one page back
            // instead.
            if (_webView.CopyBackForwardList()?.CurrentIndex is null or 1 || !_webView.CanGoBack())
            {
                base.OverridenBackAction();
                return;
            }

            _webView.GoBack();
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Intent extras are read first, with the value SplashActivity stored used as the
            // fallback. Both copies are removed so the same push is not handled again on a later
            // OnStart, even when no config is loaded yet.
            var json = Intent?.Extras?.GetString(PushData.Key);
            if (string.IsNullOrEmpty(json))
            {
                json = _secureStorage.Value.Get(PushData.Key);
                if (string.IsNullOrEmpty(json))
                    return;
            }

            var pushData = JsonConvert.DeserializeObject<PushData>(json);
            _secureStorage.Value.Remove(PushData.Key);
            Intent?.RemoveExtra(PushData.Key);

            if (_webConfig?.Url == null)
                return;

            // Keeps only the scheme and host of the configured URL. The lazy group stops at the
            // first slash after the scheme, and everything from that slash on is dropped. A URL
            // with no slash after the host does not match and stays as it is.
            var web = new Regex("(https?:\\/\\/.*?)\\/.*").Replace(_webConfig.Url, "$1");
            if (!string.IsNullOrEmpty(pushData?.Url))
            {
                // Relies on the OneWay binding to carry this back into the WebConfig setter, which
                // loads the push URL with the current cookies.
                ViewModel.WebConfig = new WebConfig
                {
                    Url = web + pushData.Url,
                    Cookies = _webConfig.Cookies
                };
                return;
            }

            // Push data without a URL only reloads the current page.
            _webView.Reload();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Created once and reused. Registering on every resume and unregistering on every
            // pause delivers barcodes only while the activity is in the foreground.
            if (_scanReceiver == null)
                _scanReceiver = new MeferiScanReceiver(_webView);
            var filter = new IntentFilter();
            foreach (var action in MeferiScanReceiver.Actions)
                filter.AddAction(action);
            // From API 33 the Exported flag is passed, letting broadcasts from other apps reach
            // the receiver.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                RegisterReceiver(_scanReceiver, filter, Android.Content.ReceiverFlags.Exported);
            else
                RegisterReceiver(_scanReceiver, filter);
        }

        protected override void OnPause()
        {
            base.OnPause();

            // Writes the in-memory cookies to persistent storage while the activity pauses.
            CookieManager.Instance?.Flush();

            if (_scanReceiver != null)
            {
                // Unregistering a receiver that is not registered throws IllegalArgumentException,
                // which is ignored here.
                try { UnregisterReceiver(_scanReceiver); }
                catch (Java.Lang.IllegalArgumentException) { }
            }
        }

        public void OnDownloadStart(
            string url,
            string userAgent,
            string contentDisposition,
            string mimetype,
            long contentLength)
        {
            // DownloadManager cannot fetch a page-local blob URL, so script text from
            // JavaScriptInterface is loaded into the page instead.
            if (url.StartsWith("blob:"))
            {
                _webView.LoadUrl(JavaScriptInterface.GetBase64StringFromBlobUrl(url));
                return;
            }

            var uri = Android.Net.Uri.Parse(url);
            // Takes the name from Content-Disposition without its inline or attachment prefix and
            // quotes. When the header is absent, a fixed name is used.
            var fileName =
                contentDisposition
                    ?.Replace("inline; filename=", "")
                    .Replace("attachment; filename=", "")
                    .Replace("\"", "")
                ?? "<Garsaza.Unknown>";

            // Handles the encoded form. For attachment; filename*=UTF-8''report%20v2.pdf the plain
            // prefix does not match, the regex strips everything through UTF-8'', decoding gives
            // report v2.pdf, and GetFileName drops any directory part.
            fileName = Regex.Replace(fileName, ".+UTF-8''", "");
            fileName = System.IO.Path.GetFileName(Java.Net.URLDecoder.Decode(fileName, "UTF-8"));

            // With no cookie for the URL the download is refused. Otherwise the cookies and the
            // WebView's user agent are sent so the server sees the same session.
            var cookies = CookieManager.Instance?.GetCookie(uri?.ToString());

            if (cookies == null)
            {
                Toast
                    .MakeText(
                        Application.Context,
                        $"Ошибка загрузки файла {fileName}",
                        ToastLength.Long)
                    ?.Show();
                return;
            }

            var request = new DownloadManager.Request(uri);
            request.SetTitle(fileName);
            request.SetDestinationInExternalPublicDir(Android.OS.Environment.DirectoryDownloads, fileName);
            request.SetNotificationVisibility(DownloadVisibility.VisibleNotifyCompleted);

            request.AddRequestHeader("cookie", cookies);
            request.AddRequestHeader("User-Agent", userAgent);

            if (Application.Context.GetSystemService("download") is DownloadManager downloadManager)
                downloadManager.Enqueue(request);

            Toast
                .MakeText(
                    Application.Context,
                    $"Скачивание файла {fileName}",
                    ToastLength.Long)
                ?.Show();
        }

        /// <summary>
        /// Answers a file chooser opened by CustomWebChromeClient with one URI on a successful
        /// pick, or with null on a cancel or empty result. The callback is cleared so it is
        /// answered only once.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent intent)
        {
            base.OnActivityResult(requestCode, resultCode, intent);

            Android.Net.Uri[] results = null;
            var result = resultCode == Result.Ok ? intent?.DataString : null;

            if (result != null)
                results = new[] { Android.Net.Uri.Parse(result) };

            _webChromeClient.FileChooserCallback?.OnReceiveValue(results);
            _webChromeClient.FileChooserCallback = null;
        }

        private void LoadUrl(string url, CookieCollection cookieCollection)
        {
            ApplyCookies(url, cookieCollection);
            _webView.LoadUrl(url);
        }

        /// <summary>
        /// Cookies are enabled, each one is set for the URL, and Flush stores them before LoadUrl
        /// starts the request.
        /// </summary>
        private static void ApplyCookies(string url, CookieCollection cookies)
        {
            if (cookies == null)
                return;

            var cookieManager = CookieManager.Instance;
            if (cookieManager == null)
                return;

            cookieManager.SetAcceptCookie(true);

            foreach (Cookie cookie in cookies)
                cookieManager.SetCookie(url, cookie.ToSetCookieString());

            cookieManager.Flush();
        }

        private void OnHttpStatusCodeReceived(object sender, int statusCode)
        {
            if (ProcessHttpStatusCodeCommand?.CanExecute(statusCode) == true)
                ProcessHttpStatusCodeCommand.Execute(statusCode);
        }

        private void OnUrlChanged(object sender, string url)
        {
            // The URL is always reported, but cookies only when non-blank, so a page without
            // cookies leaves the last cookie value in the view model.
            CurrentUrl = url;
            CurrentUrlChanged.Raise(this);

            var currentCookie = Android.Webkit.CookieManager.Instance?.GetCookie(url);

            if (string.IsNullOrWhiteSpace(currentCookie))
                return;

            CurrentCookies = currentCookie;
            CurrentCookiesChanged.Raise(this);
        }

        private void OnPageLoaded(object sender, string url)
        {
            // Loading ends only for a page whose URL begins with the configured URL, ignoring
            // case. Other pages leave the overlay as it is.
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(WebConfig.Url))
                return;

            if (url.StartsWith(WebConfig.Url, StringComparison.OrdinalIgnoreCase))
                ViewModel.SwitchLoadingState(false);
        }

        /// <summary>
        /// Derives from Java.Lang.Object because it implements a Java listener interface. On
        /// success the task result is the token handed to the push service.
        /// </summary>
        private sealed class PushTokenListener : Java.Lang.Object, Android.Gms.Tasks.IOnCompleteListener
        {
            private readonly Lazy<IPushService> _pushService = new LazyResolve<IPushService>();

            public void OnComplete(Android.Gms.Tasks.Task task)
            {
                if (!task.IsSuccessful)
                    return;

                var token = task.Result.ToString();
                _pushService.Value.RegisterDevice(token);
            }
        }

        private sealed class MeferiScanReceiver : BroadcastReceiver
        {
            public static readonly string[] Actions = new[]
            {
                "android.intent.action.MEF_ACTION",
                "com.android.server.scannerservice.broadcast",
                "scan.rcv.message",
                "nlscan.action.SCANNER_RESULT",
                "com.scanner.broadcast",
            };

            private static readonly string[] KnownExtras = new[]
            {
                "android.intent.extra.MEF_DATA1",
                "data_string",
                "barcode_string",
                "barcode",
                "data",
                "value",
                "SCAN_BARCODE1",
                "scannerdata",
                "EXTRA_BARCODE_DECODING_DATA",
            };

            private readonly WebView _webView;

            public MeferiScanReceiver(WebView webView)
            {
                _webView = webView;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                var extras = intent?.Extras;
                if (_webView == null || extras == null)
                    return;

                var barcode = ExtractBarcode(extras);
                if (string.IsNullOrEmpty(barcode))
                    return;

                // Serializing the barcode as a JSON string literal escapes quotes and backslashes,
                // so no character in it can end the literal inside the script.
                var jsonStr = JsonConvert.SerializeObject(barcode);
                var js = $"window.dispatchEvent(new CustomEvent('hwscan',{{detail:{jsonStr}}}));";
                // Post queues the script on the WebView's thread to run after OnReceive returns.
                _webView.Post(() => _webView.EvaluateJavascript(js, null));
            }

            /// <summary>
            /// Known keys are tried in their listed order. If none holds a non-empty string, the
            /// first key of any name with a non-empty string value is used. GetString gives null
            /// for non-string values, so those values are skipped.
            /// </summary>
            private static string ExtractBarcode(Bundle extras)
            {
                foreach (var key in KnownExtras)
                {
                    var value = extras.GetString(key);
                    if (!string.IsNullOrEmpty(value))
                        return value;
                }

                // Fallback: первое непустое строковое значение по любому ключу.
                foreach (var key in extras.KeySet())
                {
                    var value = extras.GetString(key);
                    if (!string.IsNullOrEmpty(value))
                        return value;
                }

                return null;
            }
        }
    }
}
