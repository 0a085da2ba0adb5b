using System.Text.RegularExpressions;
using GarsazaServer;

namespace Garsaza.Tests;

public class WebScreenTests(Srv srv) : AppTest(srv)
{
    [Fact]
    public void Links_InsideLoadOnce_OtherHostLeaves_BackWalksHistoryThenCloses()
    {
        var p = SignedIn();
        Assert.Contains(At("/web/page2"), p.Do("link /web/page2"));
        // The link must fetch page2 exactly once, with no second request for the same navigation.
        Assert.Single(Regex.Matches(Log, "GET /web/page2 -> 200"));
        var s = p.Do("link https://example.com/x");
        Assert.Contains("leaves the app: VIEW https://example.com/x\n", s);
        // A link to another host goes to the system and the web view stays on page2.
        Assert.Contains(At("/web/page2"), s);
        p.Do("link /web/page3");
        // history: /web, page2, page3; back at index 1 closes the app
        Assert.Contains(At("/web/page2"), p.Do("back"));
        Assert.EndsWith("app closed\n", p.Do("back"));
    }

    [Fact]
    public void Downloads_SaveServerFile_AndShareBlobData()
    {
        var p = SignedIn();
        Assert.Contains("toast: Скачивание файла report.txt\n", p.Do("link /web/content/report.txt"));
        Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "files", "report.txt")), File.ReadAllBytes(Path.Combine(Dir, "Download", "report.txt")));
        Assert.Contains($"js: javascript: var xhr = new XMLHttpRequest();xhr.open('GET', 'blob:{Url}/abc'", p.Do($"link blob:{Url}/abc"));
        Assert.Contains("Android.getBase64FromBlobData(base64data)", p.Screen);
        // This stands in for the page script's callback, which hands back the blob as base64.
        Assert.Contains("leaves the app: CHOOSER Сохранить файл SEND application/pdf content://", p.Do("js Android.getBase64FromBlobData data:application/pdf;base64,SGVsbG8="));
        Assert.Equal("Hello", File.ReadAllText(Path.Combine(Dir, "cache", "fileName.pdf")));
    }

    [Fact]
    public void Upload_GivesPickedFileOrNothing_ScannerDispatchesBarcode()
    {
        var p = SignedIn();
        var file = Path.Combine(Dir, "up.txt");
        File.WriteAllText(file, "x");
        Assert.Contains("leaves the app: CHOOSER GET_CONTENT */*", p.Do("upload"));
        Assert.Contains($"page file input got: file://{file}\n", p.Do($"pick {file}"));
        p.Do("upload");
        // Cancelling the pick must still answer the page's file input, here with nothing.
        Assert.Contains("page file input got: nothing\n", p.Do("pick"));
        Assert.Contains("js: window.dispatchEvent(new CustomEvent('hwscan',{detail:\"12345\"}));", p.Do("broadcast nlscan.action.SCANNER_RESULT barcode=12345"));
        Assert.Contains("{detail:\"777\"}", p.Do("broadcast com.scanner.broadcast foo=777"));
    }

    [Fact]
    public async Task Push_TokenReachesSession_NotificationAndLaunchOpenTheirPage()
    {
        var p = Start();
        p.Do("token t1");
        p.SignIn(Url);
        var session = Server.Sessions(App)[Regex.Match(Pref("CurrentSession"), "session_id=(\\w+)").Groups[1].Value];
        // Tokens reach the server asynchronously, so reads lock the list and the test polls until
        // it matches.
        string Tokens() { lock (session.Tokens) return string.Join(",", session.Tokens); }
        await Env.Until(() => Tokens() == "[t1, Android]");
        p.Do("token t2");
        // A new token replaces the old one in the session instead of being added.
        await Env.Until(() => Tokens() == "[t2, Android]");
        Assert.Contains("notification: Hi: Order 5\n", p.Do("push title=Hi body=Order 5 url=/web/orders/5"));
        p.Do("push title=Hi body=Order 6 url=/web/orders/6");
        // Each tapped notification opens its own URL, with the newest one first.
        Assert.Contains(At("/web/orders/6"), p.Do("notification"));
        Assert.Contains(At("/web/orders/5"), p.Do("notification"));
        p.Do("link /web/page2");
        // Home keeps the current page rather than reloading the start page.
        Assert.Contains(At("/web/page2"), p.Do("home"));
        Quit(p);
        // Launch extras with a url open that page directly on start.
        Assert.Contains(At("/web/orders/7"), Start("title=Hi", "body=B", "url=/web/orders/7").Screen);
    }

    [Fact]
    public void Logout_LeadsToFilledSignIn_AsDoesANotificationThen()
    {
        var p = SignedIn();
        p.Do("push title=Hi body=B url=/web/x");
        var s = p.Do("link /web/session/logout");
        Assert.Contains($"== screen: AuthActivity ==\nactivity_auth: LinearLayout\nauth_server_edit: EditText \"{Url}\"\nauth_login_edit: EditText \"admin\"\n", s);
        Assert.Null(Pref("CurrentSession"));
        s = p.Do("notification");
        // After logout a notification leads to sign-in instead of its URL.
        Assert.Contains("permissions requested", s);
        Assert.Contains("== screen: AuthActivity", s);
    }

    [Fact]
    public void StaleSession_401_LeadsToSignIn()
    {
        var first = Server.Start("http://127.0.0.1:0", Path.Combine(AppContext.BaseDirectory, "accounts.json"));
        var url = Server.Address(first);
        try { Quit(SignedIn(url)); } finally { Stop(first); }
        // The new server at the same address does not know the saved session, so start-up gets a
        // 401.
        Serve(url);
        Assert.Contains("== screen: AuthActivity", Start().Screen);
        Assert.Null(Pref("CurrentSession"));
    }
}
