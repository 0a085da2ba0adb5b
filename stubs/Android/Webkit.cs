// Stand-in for the Android platform (.NET for Android can't be had here): the WebView, its clients and
// the cookie store. The WebView fetches pages over HTTP with CookieManager's cookies; scripts are
// printed, not run.
using Android.Views;
using AndroidPhone;

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public class JavascriptInterfaceAttribute : Attribute
    {
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object? value);
    }

    public interface IDownloadListener
    {
        void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength);
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
        bool IsForMainFrame { get; }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        public WebResourceResponse(int statusCode) => StatusCode = statusCode;

        public int StatusCode { get; }
    }

    public class PermissionRequest : Java.Lang.Object
    {
        private readonly string[] _resources;

        public PermissionRequest(string[] resources) => _resources = resources;

        public string[] GetResources() => _resources;

        public void Grant(string[] resources) => Phone.Print("web permissions granted: " + string.Join(", ", resources));
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }

        public bool DomStorageEnabled { get; set; }
    }

    public class WebBackForwardList : Java.Lang.Object
    {
        public int CurrentIndex { get; init; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView? view, IWebResourceRequest? request) => false;

        public virtual void OnPageFinished(WebView? view, string? url)
        {
        }

        public virtual void DoUpdateVisitedHistory(WebView? view, string url, bool isReload)
        {
        }

        public virtual void OnReceivedHttpError(WebView? view, IWebResourceRequest? request, WebResourceResponse? errorResponse)
        {
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnPermissionRequest(PermissionRequest? request)
        {
        }

        public virtual bool OnShowFileChooser(WebView? webView, IValueCallback? filePathCallback, FileChooserParams? fileChooserParams) => false;

        public class FileChooserParams : Java.Lang.Object
        {
        }
    }

    public class WebView : View
    {
        private readonly List<string> _history = new();
        private int _index = -1;
        private int _loads;

        public WebSettings Settings { get; } = new();

        public string? Url { get; private set; }

        internal WebViewClient Client { get; private set; } = new();
        internal WebChromeClient ChromeClient { get; private set; } = new();
        internal IDownloadListener? DownloadListener { get; private set; }
        internal Dictionary<string, Java.Lang.Object> Interfaces { get; } = new();

        public void SetWebViewClient(WebViewClient client) => Client = client;

        public void SetWebChromeClient(WebChromeClient client) => ChromeClient = client;

        public void SetDownloadListener(IDownloadListener listener) => DownloadListener = listener;

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => Interfaces[interfaceName] = obj;

        public void LoadUrl(string url) => Load(url, true);

        public void Reload()
        {
            if (Url != null)
                Load(Url, false);
        }

        public bool CanGoBack() => _index > 0;

        public void GoBack()
        {
            if (CanGoBack())
                Load(_history[--_index], false);
        }

        public WebBackForwardList CopyBackForwardList() => new() { CurrentIndex = _index };

        /// <summary>
        /// Only prints the script and never calls resultCallback, where Android runs it in the page
        /// and passes the result to the callback.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback? resultCallback) => Phone.Print("js: " + script);

        private void Load(string url, bool addToHistory)
        {
            if (url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
            {
                Phone.Print("js: " + url);
                return;
            }

            // A newer load replaces one still in flight.
            var load = ++_loads;
            Phone.LoadPage(this, url, (finalUrl, status) =>
            {
                if (load != _loads)
                    return;

                if (addToHistory)
                {
                    _history.RemoveRange(_index + 1, _history.Count - _index - 1);
                    _history.Add(finalUrl);
                    _index = _history.Count - 1;
                }

                Url = finalUrl;
                // Back navigation and Reload both arrive with isReload true here, since it is just
                // the inverse of addToHistory; Android sets it only for a reload.
                Client.DoUpdateVisitedHistory(this, finalUrl, !addToHistory);
                if (status >= 400)
                    Client.OnReceivedHttpError(this, new PageRequest(finalUrl), new WebResourceResponse(status));
                Client.OnPageFinished(this, finalUrl);
            });
        }

        internal class PageRequest : IWebResourceRequest
        {
            public PageRequest(string url) => Url = Android.Net.Uri.Parse(url);

            public Android.Net.Uri Url { get; }

            public bool IsForMainFrame => true;
        }
    }

    // Cookies by host, as the WebView and DownloadManager send them.
    public class CookieManager : Java.Lang.Object
    {
        private readonly Dictionary<string, Dictionary<string, string>> _cookies = new();

        public static CookieManager Instance { get; } = new();

        public void SetAcceptCookie(bool accept)
        {
        }

        public void SetCookie(string url, string value)
        {
            // Only the leading name=value is kept; attributes such as Domain, Path and Expires are
            // dropped, where Android's cookie store applies them.
            var pair = value.Split(';')[0].Split('=', 2);
            if (pair.Length < 2)
                return;

            lock (_cookies)
            {
                var host = new Uri(url).Host;
                (_cookies.TryGetValue(host, out var jar) ? jar : _cookies[host] = new())[pair[0].Trim()] = pair[1].Trim();
            }
        }

        public string? GetCookie(string? url)
        {
            lock (_cookies)
            {
                // Looks up the exact host only, without the domain and path matching that Android
                // applies.
                return url != null && Uri.TryCreate(url, UriKind.Absolute, out var uri) && _cookies.TryGetValue(uri.Host, out var jar) && jar.Count > 0
                    ? string.Join("; ", jar.Select(c => $"{c.Key}={c.Value}"))
                    : null;
            }
        }

        public void Flush()
        {
        }
    }
}
