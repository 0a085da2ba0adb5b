/*
 * Steers navigation inside a WebView and reports it through three events: the URL after each
 * history update, the status of failed main-frame loads, and the URL of each finished page. Links
 * on the current host are reloaded into the same view after a short delay, blob links are
 * cancelled, and links to other hosts open in an outside app.
 */
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Webkit;
using MvvmCross.Base;
using Garsaza.Core.Utilities.Primitives;
using System;
using System.Threading.Tasks;

namespace Garsaza.Droid.Net;

public class CustomWebViewClient : WebViewClient
{
    public event EventHandler<string>? UrlChanged;
    public event EventHandler<int>? StatusCodeChanged;
    public event EventHandler<string>? NavigationFinished;

    private readonly Lazy<IMvxMainThreadAsyncDispatcher?> _mainThreadDispatcher = new LazyResolve<IMvxMainThreadAsyncDispatcher>();

    public override bool ShouldOverrideUrlLoading(
        WebView? view,
        IWebResourceRequest? request
    )
    {
        if (request == null || view?.Context == null || view.Url == null || request.Url == null)
        {
            return false;
        }

        // Returning true cancels the load, so a blob link does not navigate the view.
        if (request.Url.Scheme.Equals("blob"))
        {
            return true;
        }

        var currentUri = new Uri(view.Url);
        if (request.Url.Host == currentUri.Host)
        {
            var requestUrl = request.Url.ToString()!;
            // The reload runs on a thread-pool continuation after 200 ms and is sent back to the
            // main thread, because WebView calls must run there. Returning true stops the WebView
            // from loading the link itself in the meantime.
            Task.Delay(200).ContinueWith(t =>
                _mainThreadDispatcher.Value.ExecuteOnMainThreadAsync(() => view.LoadUrl(requestUrl))
            );
            return true;
        }
        else
        {
            // Other hosts open in whatever app handles ACTION_VIEW for that URI.
            Intent intent = new Intent(Intent.ActionView, request.Url);
            view.Context.StartActivity(intent);
            return true;
        }
    }

    public override void OnPageFinished(WebView? view, string? url)
    {
        base.OnPageFinished(view, url);
        NavigationFinished?.Invoke(this, url!);
    }

    public override void DoUpdateVisitedHistory(WebView? view, string url, bool isReload)
    {
        if (string.IsNullOrEmpty(url) == false)
        {
            UrlChanged?.Invoke(this, url);
        }
        base.DoUpdateVisitedHistory(view, url, isReload);
    }

    public override void OnReceivedHttpError(
        WebView? view,
        IWebResourceRequest? request,
        WebResourceResponse? errorResponse
    )
    {
        base.OnReceivedHttpError(view, request, errorResponse);

        if (errorResponse == null || request == null)
            return;

        // Errors on subresources, such as an image, are ignored; only the page itself reports a
        // status.
        if (!request.IsForMainFrame)
            return;

        StatusCodeChanged?.Invoke(this, errorResponse.StatusCode);
    }
}
