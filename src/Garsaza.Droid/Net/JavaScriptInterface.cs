/*
 * Lets page script in a WebView save blob content as a file. GetBase64StringFromBlobUrl builds a
 * javascript: URL that reads a blob into a data URL and passes it to getBase64FromBlobData on the
 * object the script calls Android. That callback decodes the payload, writes it to the external
 * cache as a PDF and offers it to other apps through a share chooser.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using AndroidX.Core.Content;
using Java.Lang;


namespace Garsaza.Droid.Net;

public class JavaScriptInterface : Java.Lang.Object
{
    private readonly Context _context;

    public JavaScriptInterface(Context context)
    {
        _context = context;
    }

    /// <summary>
    /// Called from script on a WebView bridge thread, not the UI thread. Every payload is saved
    /// under the same name, so each save overwrites the last one.
    /// </summary>
    [Android.Webkit.JavascriptInterface]
    [Java.Interop.Export("getBase64FromBlobData")]
    public void GetBase64FromBlobData(string base64Data)
    {
        ConvertBase64StringAndStoreIt(base64Data, "fileName.pdf");
    }

    public static string GetBase64StringFromBlobUrl(string blobUrl)
    {
        if (blobUrl.StartsWith("blob"))
        {
            // Backslashes are escaped before quotes so the added quote escapes are not doubled,
            // which keeps the URL inside the single-quoted script string.
            var escapedBlobUrl = blobUrl.Replace("\\", "\\\\").Replace("'", "\\'");
            return "javascript: var xhr = new XMLHttpRequest();" +
                   "xhr.open('GET', '" + escapedBlobUrl + "', true);" +
                   "xhr.responseType = 'blob';" +
                   "xhr.onload = function(e) {" +
                   "    if (this.status == 200) {" +
                   "        var blobResponse = this.response;" +
                   "        var reader = new FileReader();" +
                   "        reader.readAsDataURL(blobResponse);" +
                   "        reader.onload = function() {" +
                   "            base64data = reader.result;" +
                   "            Android.getBase64FromBlobData(base64data);" +
                   "        }" +
                   "    }" +
                   "};" +
                   "xhr.send();";
        }

        return "javascript: console.log('It is not a Blob URL');";
    }

    private void ConvertBase64StringAndStoreIt(string base64FromJs, string fileName)
    {
        var filepath = _context.GetExternalCacheDirs()[0].AbsolutePath;

        try
        {
            // Drops the data-URL prefix up to and including the comma, e.g. "data:x;base64,AAAA"
            // leaves "AAAA". With no comma, IndexOf gives -1 and nothing is removed.
            string base64Content = base64FromJs.Remove(0, base64FromJs.IndexOf(',') + 1);
            byte[] pdfAsBytes = Convert.FromBase64String(base64Content);

            var storageFilepath = $"{filepath}/{fileName}";
            System.IO.File.WriteAllBytes(storageFilepath, pdfAsBytes);

            var intent = new Intent(Intent.ActionSend);
            // The authority is the package name plus ".provider", which must match a FileProvider
            // declared in the manifest that covers the external cache.
            var fileUri = FileProvider.GetUriForFile(
                _context,
                _context.ApplicationContext!.PackageName! + ".provider",
                new Java.IO.File(storageFilepath));

            intent.SetType("application/pdf");
            intent.PutExtra(Intent.ExtraStream, fileUri);
            _context.StartActivity(Intent.CreateChooser(intent, "Сохранить файл"));
        }
        catch (global::System.Exception ex)
        {
            System.Console.WriteLine(ex);
            // The toast is posted to the main looper because this method runs on the bridge
            // thread, where a toast cannot be shown directly.
            new Handler(Looper.MainLooper).Post(() =>
                Toast.MakeText(_context, "Ошибка сохранения файла", ToastLength.Long)?.Show());
        }
    }
}
