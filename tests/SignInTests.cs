/*
 * Drives the app process through its sign-in screen. Empty fields keep the button disabled, and a
 * wrong password gives an error dialog only after a database is chosen. With one database the app
 * uses it without asking. A bare address fails over plain HTTP, other schemes are refused, and a
 * stored session opens the web page again after restart.
 */
using GarsazaServer;

namespace Garsaza.Tests;

public class SignInTests(Srv srv) : AppTest(srv)
{
    /// <summary>
    /// The loading overlay's lines: shown while a request runs, marked gone when idle.
    /// </summary>
    const string Busy = "LoadingOverlayView: FrameLayout\n", Idle = "LoadingOverlayView: FrameLayout gone\n";

    [Fact]
    public void SignIn_ChecksFieldsAndPassword_AsksDatabase_OpensWeb_RestartKeepsIt()
    {
        var p = Start();
        Assert.Contains("== screen: AuthActivity ==\nactivity_auth: LinearLayout\nauth_server_edit: EditText \"\"\nauth_login_edit: EditText \"\"\n" +
            "auth_password_edit: EditText \"\"\nauth_auth_button: Button \"Войти\" disabled\n", p.Screen);
        p.Do($"type auth_server_edit {Url}");
        p.Do("type auth_login_edit admin");
        Assert.Contains("tap ignored: auth_auth_button is disabled", p.Do("tap auth_auth_button"));
        p.Do("type auth_password_edit bad");
        var s = p.Do("tap auth_auth_button");
        // The database list comes before the password is checked, and the overlay is still up.
        Assert.Contains("items: garsaza | demo", s);
        Assert.Contains(Busy, s);
        Assert.Contains("dialog: Упс..\n  Авторизоваться не удалось.", p.Do("choose garsaza"));
        p.Do("choose Ок");
        p.Do("type auth_password_edit admin");
        p.Do("tap auth_auth_button");
        // Cancelling the database choice returns to the form with the overlay hidden, no dialog
        // and nothing saved.
        s = p.Do("cancel");
        Assert.Contains("== screen: AuthActivity", s);
        Assert.Contains(Idle, s);
        Assert.DoesNotContain("dialog:", s);
        Assert.Null(Pref("CurrentSession"));

        p.Do("tap auth_auth_button");
        s = p.Do("choose garsaza");
        Assert.Contains("permissions requested: CAMERA, RECORD_AUDIO, POST_NOTIFICATIONS, WRITE_EXTERNAL_STORAGE\n== screen: MainActivity", s);
        Assert.Contains(At("/web") + Idle, s);
        Assert.Contains("web permissions granted: android.webkit.resource.VIDEO_CAPTURE, android.webkit.resource.AUDIO_CAPTURE\n", p.Do("ask android.webkit.resource.VIDEO_CAPTURE android.webkit.resource.AUDIO_CAPTURE"));
        // The saved cookies include tz=UTC, set by the /web page after sign-in.
        Assert.Matches("session_id=\\w+; tz=UTC", Pref("CurrentSession"));
        Quit(p);
        // A new process on the same data directory restores the session and skips sign-in.
        s = Start().Screen;
        Assert.Contains("== screen: MainActivity", s);
        Assert.Contains(At("/web"), s);
    }

    [Fact]
    public void SignIn_AddsHttpsToBareAddress_RefusesOtherScheme_BackCloses()
    {
        var p = Start();
        p.Do("type auth_login_edit admin");
        p.Do("type auth_password_edit admin");
        p.Do($"type auth_server_edit {Url.Replace("http://", "")}");
        // The address without a scheme gets https, which the plain-HTTP test server cannot answer.
        Assert.Contains("dialog: Упс..\n  Не удалось подключиться к API Модули.\n", p.Do("tap auth_auth_button"));
        p.Do("choose Ок");
        p.Do($"type auth_server_edit {Env.ClosedUrl().Replace("http:", "ftp:")}");
        Assert.Contains("dialog: Упс..\n  Недопустимая схема обращения к API Модули.", p.Do("tap auth_auth_button"));
        p.Do("choose Ок");
        // Back on the sign-in screen closes the app.
        Assert.EndsWith("app closed\n", p.Do("back"));
    }

    [Fact]
    public void SignIn_SingleDatabase_UsedWithoutAsking()
    {
        var accounts = Path.Combine(Dir, "accounts.json");
        // One database, named only, so the app has no list to offer.
        File.WriteAllText(accounts, "{\"databases\":{\"only\":[{\"login\":\"admin\",\"password\":\"admin\",\"uid\":2,\"name\":\"A\"}]}}");
        var url = Server.Address(Serve(accounts: accounts));
        var s = SignedIn(url).Screen;
        Assert.DoesNotContain("dialog:", s);
        Assert.Contains(At("/web", url), s);
    }
}
