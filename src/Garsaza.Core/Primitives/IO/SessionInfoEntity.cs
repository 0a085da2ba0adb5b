/*
 * Flat, all-string form of a session for JSON storage. Cookies become one "name=value; name=value"
 * string, and timestamps use the round-trip "O" format with the invariant culture so SessionInfo
 * can parse them back. The private constructor lets Newtonsoft.Json create instances and fill the
 * init properties.
 */
using Garsaza.Core.Extensions;
using Garsaza.Core.Primitives.Interfaces;
using Newtonsoft.Json;

namespace Garsaza.Core.Primitives.IO;

public class SessionInfoEntity
{
    private const string TimestampFormat = "O";

    public SessionInfoEntity(ISessionInfo info)
    {
        Service = info.Service;
        Database = info.Database;
        Login = info.Login;
        Cookies = info.Cookies.ToKeyValueString();
        LoggedAt = info.LoggedAt.ToString(TimestampFormat, System.Globalization.CultureInfo.InvariantCulture);
        UpdatedAt = info.UpdatedAt.ToString(TimestampFormat, System.Globalization.CultureInfo.InvariantCulture);
    }

    [JsonConstructor]
    private SessionInfoEntity()
    {
    }

    public string Service { get; init; }

    public string Database { get; init; }

    public string Login { get; init; }

    public string Cookies { get; init; }

    public string LoggedAt { get; init; }

    public string UpdatedAt { get; init; }
}
