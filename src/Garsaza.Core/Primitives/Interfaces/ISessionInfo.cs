/*
 * A logged-in session: service, database and login, its cookies, and when it started and was last
 * updated.
 */
using System.Net;

namespace Garsaza.Core.Primitives.Interfaces;

public interface ISessionInfo
{
    string Service { get; }

    string Login { get; }
    
    string Database { get; }

    CookieCollection Cookies { get; }

    DateTimeOffset LoggedAt { get; }

    DateTimeOffset UpdatedAt { get; }

    void UpdateCookie(CookieCollection cookieCollection);
}
