// Stand-in for the Garsaza server (Odoo-style JSON-RPC): the real one can't be had here.
// A small working replacement used by the app's runs and tests.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace GarsazaServer;

/// <summary>
/// Runs an ASP.NET Core app that reads accounts for each database from a JSON file and answers
/// JSON-RPC database-list and login posts. A login stores a Session under a random id in the
/// singleton SessionStore and sets that id as the session_id cookie. File downloads and web pages
/// check that cookie. Device-token registration checks a session_id passed in the request body and
/// also needs the database to match. Start returns once the server listens, so callers can read
/// Address and Sessions, and each handled request is printed with any detail its handler set.
/// </summary>
public sealed record Account(string Login, string Password, int Uid, string Name);

public sealed class Session
{
    public required string Database { get; init; }
    public required string Login { get; init; }
    public required int Uid { get; init; }
    public required string Name { get; init; }
    /// <summary>Device tokens registered for this session: token -> platform (lock it to read while the server runs).</summary>
    public Dictionary<string, string> Tokens { get; } = new();
}

/// <summary>Live sessions: session id -> Session.</summary>
public sealed class SessionStore : ConcurrentDictionary<string, Session> { }

public sealed record DeviceRequest(string? OldToken, string? NewToken, string? Platform, string? Cookie, string? Database, bool IsProduction);

public static class Server
{
    public static void Main(string[] args)
    {
        var i = Array.IndexOf(args, "--urls");
        var url = i >= 0 && i + 1 < args.Length ? args[i + 1] : "http://127.0.0.1:8069";
        var app = Start(url, Path.Combine(AppContext.BaseDirectory, "accounts.json"));
        Console.WriteLine($"[server] listening on {Address(app)}");
        app.WaitForShutdown();
    }

    public static string Address(WebApplication app) =>
        app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();

    public static SessionStore Sessions(WebApplication app) => app.Services.GetRequiredService<SessionStore>();

    public static WebApplication Start(string url, string accountsPath)
    {
        var opts = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        var dbs = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, Account[]>>>(File.ReadAllText(accountsPath), opts)!["databases"];
        var files = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(accountsPath))!, "files");
        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.Services.AddSingleton<SessionStore>();
        var app = builder.Build();
        var sessions = Sessions(app);
        app.Urls.Add(url);

        app.Use(async (ctx, next) =>
        {
            await next();
            var detail = ctx.Items["detail"] is string d ? $" ({d})" : "";
            Console.WriteLine($"[server] {ctx.Request.Method} {ctx.Request.Path} -> {ctx.Response.StatusCode}{detail}");
        });

        app.MapPost("/web/database/list", () => Rpc(result: dbs.Keys));

        app.MapPost("/web/session/authenticate", async (HttpContext ctx) =>
        {
            JsonNode? p = null;
            try { p = (await JsonNode.ParseAsync(ctx.Request.Body))?["params"]; } catch (JsonException) { }
            string? db = Str(p?["db"]), login = Str(p?["login"]), password = Str(p?["password"]);
            var acc = db != null && dbs.TryGetValue(db, out var list) ? list.FirstOrDefault(a => a.Login == login && a.Password == password) : null;
            if (acc == null)
            {
                ctx.Items["detail"] = $"access denied for {login}@{db}";
                return Rpc(error: new { code = 200, message = "Odoo Server Error",
                    data = new { name = "odoo.exceptions.AccessDenied", message = "Access Denied", debug = "", arguments = new[] { "Access Denied" } } });
            }
            var id = Guid.NewGuid().ToString("N");
            sessions[id] = new Session { Database = db!, Login = acc.Login, Uid = acc.Uid, Name = acc.Name };
            ctx.Response.Headers.SetCookie = $"session_id={id}; Path=/; HttpOnly";
            ctx.Items["detail"] = $"{acc.Login}@{db}, session {id}";
            return Rpc(result: new { uid = acc.Uid, name = acc.Name });
        });

        app.MapGet("/web/login", () => Results.Content(
            "<!DOCTYPE html><title>Garsaza - Login</title><form method=\"post\" action=\"/web/login\">" +
            "<input name=\"login\" placeholder=\"Login\"><input name=\"password\" type=\"password\" placeholder=\"Password\">" +
            "<button>Log in</button></form>", "text/html"));

        app.MapGet("/web/session/logout", (HttpContext ctx) =>
        {
            if (ctx.Request.Cookies["session_id"] is { } id) sessions.TryRemove(id, out _);
            return Results.Redirect("/web/login");
        });

        app.MapGet("/web/content/{name}", (HttpContext ctx, string name) =>
        {
            if (Check(ctx, sessions, out _) is { } denied) return denied;
            var path = Path.Combine(files, Path.GetFileName(name));
            if (!File.Exists(path)) return Results.NotFound();
            ctx.Response.Headers.ContentDisposition = $"attachment; filename=\"{Path.GetFileName(name)}\"";
            return Results.File(path, "application/octet-stream");
        });

        // The web client's page; like Odoo's, it keeps the user's time zone in a cookie of its own.
        app.MapGet("/web/{**rest}", (HttpContext ctx) =>
        {
            if (Check(ctx, sessions, out var s) is { } denied) return denied;
            ctx.Response.Headers.SetCookie = "tz=UTC; Path=/";
            return Results.Content(
                $"<!DOCTYPE html><title>Garsaza</title><p>{s!.Name} @ {s.Database}</p><a href=\"/web/session/logout\">Log out</a>", "text/html");
        });

        app.MapPost("/garsaza/mobile/register_device", (HttpContext ctx, DeviceRequest r) =>
        {
            var id = (r.Cookie ?? "").Split(';').Select(c => c.Trim().Split('=', 2))
                .FirstOrDefault(kv => kv.Length == 2 && kv[0] == "session_id")?[1];
            if (id == null || !sessions.TryGetValue(id, out var s) || s.Database != r.Database)
            {
                ctx.Items["detail"] = $"no live session {id} in {r.Database}";
                return Results.StatusCode(403);
            }
            lock (s.Tokens)
            {
                if (r.OldToken != null) s.Tokens.Remove(r.OldToken);
                if (r.NewToken != null) s.Tokens[r.NewToken] = r.Platform ?? "";
            }
            ctx.Items["detail"] = $"{s.Login}@{s.Database}: {r.OldToken} -> {r.NewToken} ({r.Platform})";
            return Results.Ok();
        });

        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

    static IResult Rpc(object? result = null, object? error = null) => Results.Json(error == null
        ? new { jsonrpc = "2.0", id = (object?)null, result }
        : (object)new { jsonrpc = "2.0", id = (object?)null, error });

    // No session_id cookie -> 302 to /web/login; a cookie naming no live session -> 401; else null and the session.
    static IResult? Check(HttpContext ctx, SessionStore sessions, out Session? s)
    {
        s = null;
        if (ctx.Request.Cookies["session_id"] is not { } id) return Results.Redirect("/web/login");
        return sessions.TryGetValue(id, out s) ? null : Results.StatusCode(401);
    }
}
