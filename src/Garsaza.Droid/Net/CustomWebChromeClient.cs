/*
 * Serves a WebView's page requests: permission requests are granted with every resource asked for,
 * and file pickers open a system chooser through the start-for-result delegate given at
 * construction.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Webkit;

namespace Garsaza.Droid.Net;

public class CustomWebChromeClient : WebChromeClient
{
    /// <summary>
    /// Stays set after OnShowFileChooser returns; the next chooser call answers it with null before
    /// replacing it.
    /// </summary>
    public IValueCallback? FileChooserCallback;

    private Action<Intent, int> _startActivityForResultCallback;

    public CustomWebChromeClient(Action<Intent, int> startActivityForResultCallback)
    {
        _startActivityForResultCallback = startActivityForResultCallback;
    }

    public override void OnPermissionRequest(PermissionRequest? request)
    {
        request?.Grant(request.GetResources());
    }

    public override bool OnShowFileChooser(
        WebView? webView,
        IValueCallback? filePathCallback,
        FileChooserParams? fileChooserParams
    )
    {
        // An earlier picker that is still waiting is answered with null first, so that page is not
        // left pending.
        FileChooserCallback?.OnReceiveValue(null);
        FileChooserCallback = filePathCallback;

        Intent innerIntent = new Intent(Intent.ActionGetContent);
        innerIntent.AddCategory(Intent.CategoryOpenable);
        innerIntent.SetType("*/*");

        Intent chooserIntent = new Intent(Intent.ActionChooser);
        chooserIntent.PutExtra(Intent.ExtraIntent, innerIntent);

        // The chooser is started with request code 0. Returning true tells the WebView that the
        // picker is handled here.
        _startActivityForResultCallback(chooserIntent, 0);

        return true;
    }
}
