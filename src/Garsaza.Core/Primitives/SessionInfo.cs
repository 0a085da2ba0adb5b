/*
 * In-memory session, built either fresh at login or from a stored SessionInfoEntity. The login
 * constructor stamps LoggedAt with the current time and gets UpdatedAt through UpdateCookie. The
 * restore constructor parses both stored timestamps and rebuilds the cookies from their flat
 * string. UpdateCookie swaps in the whole collection and refreshes UpdatedAt.
 */
using Garsaza.Core.Extensions;
using Garsaza.Core.Primitives.Interfaces;
using Garsaza.Core.Primitives.IO;
using System.Net;

namespace Garsaza.Core.Primitives;

public class SessionInfo : ISessionInfo
{
    public string Service { get; }

    public string Database { get; }

    public string Login { get; }

    public CookieCollection Cookies { get; private set; }

    public DateTimeOffset LoggedAt { get; }
    public DateTimeOffset UpdatedAt { get; private set; }

    public SessionInfo(string service, string database, string login, CookieCollection cookies)
    {
        Service = service;
        Database = database;
        Login = login;
        LoggedAt = DateTimeOffset.Now;

        // Going through UpdateCookie sets UpdatedAt and throws ArgumentNullException on null
        // cookies.
        UpdateCookie(cookies);
    }

    public SessionInfo(SessionInfoEntity entity)
    {
        Service = entity.Service;
        Database = entity.Database;
        Login = entity.Login;
        LoggedAt = ParseTimestamp(entity.LoggedAt);
        UpdatedAt = ParseTimestamp(entity.UpdatedAt);

        // Only name and value survive this round trip; each restored cookie gets none of its
        // original path, domain or other attributes.
        var cookieCollection = new CookieCollection();

        cookieCollection.ReadFromString(entity.Cookies);

        Cookies = cookieCollection;
    }

    public void UpdateCookie(CookieCollection cookieCollection)
    {
        cookieCollection = cookieCollection ?? throw new ArgumentNullException(nameof(cookieCollection));

        Cookies = cookieCollection;
        UpdatedAt = DateTimeOffset.Now;
    }

    private static DateTimeOffset ParseTimestamp(string value)
    {
        // The invariant round-trip parse matches the "O" text written by SessionInfoEntity. If it
        // fails, the current culture is tried. If both fail, the current time is used, so a
        // damaged timestamp never throws.
        if (DateTimeOffset.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out var result))
            return result;

        if (DateTimeOffset.TryParse(value, out result))
            return result;

        return DateTimeOffset.Now;
    }
}
