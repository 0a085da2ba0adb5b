/*
 * Base class for tests that run the app as a separate process. Each test instance gets a fresh
 * temp data directory, and Console.Out is swapped for a StringWriter, so request lines the
 * in-process servers print collect in Log. Every phone run and extra server a test starts is kept
 * in a list, which Dispose tears down before deleting the directory and restoring the console.
 */
using System.Text.Json.Nodes;
using GarsazaServer;
using Microsoft.AspNetCore.Builder;

namespace Garsaza.Tests;

// A job test: the app on the phone with its own fresh data dir, against the class's server (or servers of its own).
public abstract class AppTest(Srv srv) : IClassFixture<Srv>, IDisposable
{
    protected readonly string Dir = Directory.CreateTempSubdirectory("garsaza-").FullName;
    readonly List<IDisposable> owned = new();
    /// <summary>
    /// Must stay above log: field initializers run in order, so this reads the real Console.Out
    /// before Capture replaces it.
    /// </summary>
    readonly TextWriter console = Console.Out;
    readonly StringWriter log = Capture();
    // What the in-process servers printed during the test: "[server] GET /web -> 200" a request.
    protected string Log => log.ToString();
    protected string Url => srv.Url;
    protected WebApplication App => srv.App;

    protected PhoneRun Start(params string[] extras) => Own(new PhoneRun(Dir, extras));

    protected PhoneRun SignedIn(string url = null)
    {
        var p = Start();
        Assert.Contains("== screen: MainActivity", p.SignIn(url ?? Url));
        return p;
    }

    /// <summary>
    /// Port 0 lets the OS pick a free port; read it back with Server.Address.
    /// </summary>
    protected WebApplication Serve(string url = "http://127.0.0.1:0", string accounts = null) =>
        Own(Server.Start(url, accounts ?? Path.Combine(AppContext.BaseDirectory, "accounts.json")));

    protected static void Stop(WebApplication a) { a.StopAsync().Wait(); ((IDisposable)a).Dispose(); }

    protected string At(string path, string url = null) => $"web_view: WebView {url ?? Url}{path}\n";

    protected string Pref(string key)
    {
        var f = Path.Combine(Dir, "shared_prefs", "Garsaza.json");
        return File.Exists(f) ? JsonNode.Parse(File.ReadAllText(f))?[key]?.GetValue<string>() : null;
    }

    /// <summary>
    /// Taken out of owned first, so Dispose does not dispose it a second time.
    /// </summary>
    protected void Quit(PhoneRun p) { owned.Remove(p); p.Dispose(); }

    static StringWriter Capture() { var w = new StringWriter(); Console.SetOut(w); return w; }

    protected T Own<T>(T d) where T : IDisposable { owned.Add(d); return d; }

    public void Dispose()
    {
        foreach (var d in owned) if (d is WebApplication a) Stop(a); else d.Dispose();
        Directory.Delete(Dir, true);
        Console.SetOut(console);
    }
}
