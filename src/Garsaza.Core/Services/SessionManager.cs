/*
 * Owns the single current session and mirrors it in secure storage. The constructor restores any
 * stored session, so Current is set before the first call. A login counts only with a success
 * status and at least one cookie; it then replaces Current, stores it, and remembers the service
 * and login. UpdateCookie merges cookies and rewrites storage only when the flattened cookie
 * string changes. Logout clears the session entries and calls the push service with a null token.
 */
using Garsaza.Api.Interfaces;
using Garsaza.Core.Extensions;
using Garsaza.Core.Primitives;
using Garsaza.Core.Primitives.Interfaces;
using Garsaza.Core.Primitives.IO;
using Garsaza.Core.Services.Interfaces;
using Garsaza.Core.Utilities.Interfaces;
using Garsaza.Core.Utilities.Primitives;
using Garsaza.DTO.Auth;
using Garsaza.Net.JsonRPC;
using Newtonsoft.Json;
using System.Net;

namespace Garsaza.Core.Services;

public class SessionManager : ISessionManager
{
    public ISessionInfo Current { get; private set; }

    private readonly LazyResolve<IAuthApi> _lazyAuthApi = new();
    private readonly LazyResolve<IPushService> _lazyPushService = new();

    private readonly ISecureValueStorage _secureStorage;

    public SessionManager(ISecureValueStorage secureStorage)
    {
        _secureStorage = secureStorage;
        Current = RestoreSession();
    }

    public async Task<string[]> GetDatabaseListAsync(string serviceUrl)
    {
        var jrpcResult = await _lazyAuthApi.Value.GetDatabaseListAsync(serviceUrl);

        // Any non-success status yields null rather than an empty array, so callers must check for
        // null.
        return jrpcResult.Status == Net.ApiActionResult.Success ? jrpcResult.Content.Result : null;
    }

    public async Task<JRPCResponse<AuthResponseDTO>> TryLoginAsync(string serviceUrl, string database, string login, string password)
    {
        var jrpcResult = await _lazyAuthApi.Value.LoginAsync(serviceUrl, database, login, password);

        if (jrpcResult.Status != Net.ApiActionResult.Success)
        {
            return jrpcResult;
        }

        // The login succeeded only if the server handed us a session cookie.
        if (jrpcResult.Cookies == null || jrpcResult.Cookies.Count == 0)
        {
            // A success without cookies is reported as HttpError, and Current and storage are left
            // unchanged.
            jrpcResult.Status = Net.ApiActionResult.HttpError;
            return jrpcResult;
        }

        Current = new SessionInfo(serviceUrl, database, login, jrpcResult.Cookies);

        StoreSession(Current);

        // These entries outlive Logout, which removes only the session and device-token entries.
        _secureStorage.Add(AppSetting.PreviousService, Current.Service);
        _secureStorage.Add(AppSetting.PreviousLogin, Current.Login);

        return jrpcResult;
    }

    public Task Logout()
    {
        // With no current session, Logout returns at once and the push service is not called.
        if (Current == null)
            return Task.CompletedTask;

        Current = null;
        _secureStorage.Remove(AppSetting.CurrentSession);
        _secureStorage.Remove(AppSetting.CurrentDeviceToken);
        _lazyPushService.Value.RegisterDevice(null);

        return Task.CompletedTask;
    }

    public void UpdateCookie(CookieCollection cookieCollection)
    {
        if (Current == null || cookieCollection == null || cookieCollection.Count == 0)
        {
            return;
        }

        // MergeWith copies the current cookies, then the incoming ones, into a new collection.
        // CookieCollection.Add replaces a cookie with the same name, domain and path, so incoming
        // values win.
        var newCookieCollection = Current.Cookies.MergeWith(cookieCollection);

        // Comparing the flat strings skips the write when nothing changed. For example, current
        // "sid=1" merged with incoming "sid=1" again gives "sid=1", so storage is left alone.
        if (newCookieCollection.ToKeyValueString() == Current.Cookies.ToKeyValueString())
        {
            return;
        }

        Current.UpdateCookie(newCookieCollection);

        StoreSession(Current);
    }

    private void StoreSession(ISessionInfo session)
    {
        // Flattening through SessionInfoEntity stores the cookies and times as plain strings.
        var json = JsonConvert.SerializeObject(new SessionInfoEntity(session));

        _secureStorage.Add(AppSetting.CurrentSession, json);
    }

    private ISessionInfo RestoreSession()
    {
        // The enum extension turns this key into the string "CurrentSession".
        var json = _secureStorage.Get(AppSetting.CurrentSession);

        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            var entity = JsonConvert.DeserializeObject<SessionInfoEntity>(json);

            return entity == null ? null : new SessionInfo(entity);
        }
        catch (Exception)
        {
            // The persisted session is corrupt - drop it.
            _secureStorage.Remove(AppSetting.CurrentSession);

            return null;
        }
    }
}
