/*
 * Runs the app's session manager, JSON-RPC helper and push service in process over an in-memory
 * store. They talk to the Srv fixture's server or to a Fake server that gives a fixed status and
 * body. The tests check what reaches the server's SessionStore and what gets saved. The failing
 * logins tested leave no session and write nothing, and transport failures map to ApiActionResult
 * values. Device tokens go out only with a stored session, and the previous token goes along as
 * OldToken when it changes.
 */
using Garsaza.Core.Extensions;
using Garsaza.Core.Primitives;
using Garsaza.Core.Primitives.IO;
using Garsaza.Core.Services.Interfaces;
using Garsaza.DTO.Auth;
using Garsaza.Net;
using Garsaza.Net.JsonRPC;
using Garsaza.SharedNetwork.Utilities;
using GarsazaServer;
using MvvmCross;
using Newtonsoft.Json;

namespace Garsaza.Tests;

public class NetworkTests(Srv srv) : IClassFixture<Srv>
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test starts with an empty store.
    /// </summary>
    readonly Mem store = new();

    [Fact]
    public async Task DatabaseList_FromServer_NullWithoutServer()
    {
        var sm = Env.Setup(store);
        Assert.Equal(new[] { "garsaza", "demo" }, await sm.GetDatabaseListAsync(srv.Url));
        Assert.Null(await sm.GetDatabaseListAsync(Env.ClosedUrl()));
    }

    [Fact]
    public async Task Login_KeepsSession()
    {
        var sm = Env.Setup(store);
        Assert.Equal(ApiActionResult.Success, (await sm.TryLoginAsync(srv.Url, "garsaza", "admin", "admin")).Status);
        var id = sm.Current.Cookies["session_id"].Value;
        Assert.True(Server.Sessions(srv.App).ContainsKey(id));
        var e = JsonConvert.DeserializeObject<SessionInfoEntity>(store.Get(AppSetting.CurrentSession));
        // Only the session cookie is kept, as authenticate sets no other.
        Assert.Equal((srv.Url, "garsaza", "admin", "session_id=" + id), (e.Service, e.Database, e.Login, e.Cookies));
        Assert.Equal((srv.Url, "admin"), (store.Get(AppSetting.PreviousService), store.Get(AppSetting.PreviousLogin)));
    }

    [Theory]
    [InlineData(false, ApiActionResult.NetworkRequestFailed)] // wrong password: JSON-RPC error
    [InlineData(true, ApiActionResult.HttpError)] // 200 without Set-Cookie
    public async Task Login_Failing_KeepsNoSession(bool noCookie, ApiActionResult expected)
    {
        // The fake answers 200 with a result but no Set-Cookie; the wrong-password case goes to
        // the real server, which reports a JSON-RPC error instead.
        await using var fake = Env.Fake(200, "{\"jsonrpc\":\"2.0\",\"result\":{\"uid\":2,\"name\":\"A\"}}");
        var sm = Env.Setup(store);
        var r = await sm.TryLoginAsync(noCookie ? Server.Address(fake) : srv.Url, "garsaza", "admin", noCookie ? "admin" : "bad");
        Assert.Equal(expected, r.Status);
        Assert.Null(sm.Current);
        // Not even the previous service and login are written.
        Assert.Empty(store);
    }

    [Theory]
    [InlineData(500, false, ApiActionResult.NetworkRequestFailed)]
    [InlineData(0, true, ApiActionResult.RequestCancelled)]
    [InlineData(0, false, ApiActionResult.NetworkRequestFailed)]
    public async Task JRPCHelper_MapsFailures(int status, bool cancelled, ApiActionResult expected)
    {
        await using var fake = Env.Fake(status, "{\"jsonrpc\":\"2.0\",\"result\":{\"uid\":2}}");
        // Status 0 means no server: with an already-cancelled token the result is
        // RequestCancelled, otherwise NetworkRequestFailed.
        var url = status == 0 ? Env.ClosedUrl() : Server.Address(fake);
        var r = await JRPCHelper.RequestObject<AuthRequestDTO, AuthResponseDTO>(url, new AuthRequestDTO("garsaza"), new CancellationToken(cancelled));
        Assert.Equal(expected, r.Status);
        Assert.Same(r.Content, ((BaseJRPCResponse)r).Content);
    }

    [Fact]
    public async Task RegisterDevice_WithSession_SendsAndStoresToken()
    {
        var sm = Env.Setup(store);
        await sm.TryLoginAsync(srv.Url, "garsaza", "admin", "admin");
        var s = Server.Sessions(srv.App)[sm.Current.Cookies["session_id"].Value];
        var push = Mvx.IoCProvider.Resolve<IPushService>();
        // Copies under the lock because the server changes the dictionary on its own request
        // threads.
        Dictionary<string, string> Tokens() { lock (s.Tokens) return new(s.Tokens); }

        push.RegisterDevice("t1");
        await Env.Until(() => store.Get(AppSetting.CurrentDeviceToken) == "t1");
        Assert.Equal(new Dictionary<string, string> { ["t1"] = "Android" }, Tokens());

        var w = store.Writes;
        push.RegisterDevice("t1");
        // Registering the current token again sends no OldToken; the next call, with t2, sends t1
        // so the server drops it.
        Assert.Null(Env.Spy.Sent[1].OldToken);
        await Env.Until(() => store.Writes > w); // stores complete out of order otherwise
        push.RegisterDevice("t2");
        Assert.Equal("t1", Env.Spy.Sent[2].OldToken);
        await Env.Until(() => store.Get(AppSetting.CurrentDeviceToken) == "t2");
        Assert.Equal(new Dictionary<string, string> { ["t2"] = "Android" }, Tokens());
    }

    [Theory]
    [InlineData(false)] // no session: nothing sent
    [InlineData(true)] // a session the server doesn't know: 403
    public async Task RegisterDevice_NoLiveSession_StoresNothing(bool stale)
    {
        // The stored cookie names no live session, so the request is sent and the server answers
        // 403.
        if (stale) store[nameof(AppSetting.CurrentSession)] = JsonConvert.SerializeObject(new { Service = srv.Url, Database = "garsaza", Cookies = "session_id=gone" });
        Env.Setup(store);
        Mvx.IoCProvider.Resolve<IPushService>().RegisterDevice("t1");
        // A fixed wait, since nothing changes that could be polled for.
        await Task.Delay(500);
        Assert.Equal(stale ? 1 : 0, Env.Spy.Sent.Count);
        Assert.Null(store.Get(AppSetting.CurrentDeviceToken));
    }
}
