/*
 * Contracts for session handling. ISessionManager lists databases, logs in against a service and
 * database, logs out and merges fresh cookies. IPushService registers the device push token.
 */
using Garsaza.Core.Primitives.Interfaces;
using Garsaza.Net.JsonRPC;
using Garsaza.DTO.Auth;
using System.Net;

namespace Garsaza.Core.Services.Interfaces;

public interface IPushService
{
    void RegisterDevice(string token);
}

public interface ISessionManager
{
    ISessionInfo Current { get; }

    Task<string[]> GetDatabaseListAsync(string serviceUrl);

    Task<JRPCResponse<AuthResponseDTO>> TryLoginAsync(string serviceUrl, string database, string login, string password);

    Task Logout();

    void UpdateCookie(CookieCollection cookieCollection);
}
