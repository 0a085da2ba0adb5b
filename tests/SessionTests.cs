/*
 * Checks how the session manager restores, drops and updates the session saved as JSON under
 * CurrentSession in an in-memory store.
 */
using System.Net;
using Garsaza.Core.Extensions;
using Garsaza.Core.Primitives;
using Garsaza.Core.Primitives.IO;
using Newtonsoft.Json;

namespace Garsaza.Tests;

public class SessionTests
{
    const string Json = "{\"Service\":\"http://s\",\"Database\":\"demo\",\"Login\":\"demo\",\"Cookies\":\"session_id=abc; tz=UTC\"," +
        "\"LoggedAt\":\"2024-05-01T10:00:00.0000000+00:00\",\"UpdatedAt\":\"2024-05-01T10:00:00.0000000+00:00\"}";

    /// <summary>
    /// Seeds the same key that store.Get(AppSetting.CurrentSession) reads.
    /// </summary>
    static Mem With(string json) => new() { [nameof(AppSetting.CurrentSession)] = json };

    [Fact]
    public void StoredSession_IsRestored()
    {
        var c = Env.Setup(With(Json)).Current;
        Assert.Equal(("http://s", "demo", "demo", "session_id=abc; tz=UTC"), (c.Service, c.Database, c.Login, c.Cookies.ToKeyValueString()));
        Assert.Equal(new DateTimeOffset(2024, 5, 1, 10, 0, 0, TimeSpan.Zero), c.LoggedAt);
    }

    [Fact]
    public void CorruptSession_IsDropped()
    {
        // Truncated JSON gives no session, and the bad value is removed from the store.
        var store = With("{\"Service\":[");
        Assert.Null(Env.Setup(store).Current);
        Assert.Null(store.Get(AppSetting.CurrentSession));
    }

    [Fact]
    public void UpdateCookie_StoresOnlyRealChange()
    {
        var store = With(Json);
        var sm = Env.Setup(store);
        sm.UpdateCookie(new CookieCollection { new Cookie("tz", "UTC") });
        // tz=UTC is already there with that value, so the stored JSON stays unchanged, UpdatedAt
        // included.
        Assert.Equal(Json, store.Get(AppSetting.CurrentSession));
        sm.UpdateCookie(new CookieCollection { new Cookie("lang", "en") });
        // A new cookie is appended after the existing ones.
        Assert.Equal("session_id=abc; tz=UTC; lang=en", sm.Current.Cookies.ToKeyValueString());
        Assert.Equal("session_id=abc; tz=UTC; lang=en", JsonConvert.DeserializeObject<SessionInfoEntity>(store.Get(AppSetting.CurrentSession)).Cookies);
    }
}
