using System.Net;

namespace Garsaza.Core.Extensions;

/// <summary>
/// Parses cookies from raw strings into a CookieCollection and renders them back as "name=value"
/// text. Malformed pairs are skipped silently.
/// </summary>
public static class CookieCollectionExtensions
{
    // Cookie attribute names that must never be sent back on subsequent requests (they are response-only
    // metadata, not request parameters).
    private static readonly HashSet<string> ReservedAttributes = new(StringComparer.OrdinalIgnoreCase)
    {
        "Expires", "Max-Age", "Domain", "Path", "Secure", "HttpOnly", "SameSite", "Version", "Comment"
    };

    const string CookieJoinSeparator = "; ";

    const char CookieSeparator = ';';
    const char KeyValueSeparator = '=';
    
    /// <summary>
    /// Splits on ';', so "sid=abc; lang=ru" yields two cookies. AddParsed trims the space before
    /// "lang". Null or blank input leaves the collection unchanged.
    /// </summary>
    public static void ReadFromString(this CookieCollection cookieCollection, string cookieString)
    {
        if (string.IsNullOrWhiteSpace(cookieString))
        {
            return;
        }

        // Store the "name=value" pairs straight from the cookie string.
        foreach (var pair in cookieString.Split(CookieSeparator))
        {
            AddParsed(cookieCollection, pair);
        }
    }

    /// <summary>
    /// Each header contributes at most one cookie. A null sequence, or a blank header, adds
    /// nothing.
    /// </summary>
    public static void ReadFromSetCookieHeaders(this CookieCollection cookieCollection, IEnumerable<string> headers)
    {
        if (headers == null)
        {
            return;
        }

        foreach (var header in headers)
        {
            if (string.IsNullOrWhiteSpace(header))
            {
                continue;
            }

            // A Set-Cookie header carries "name=value" followed by attribute tokens (Path, Secure, HttpOnly, ...);
            // only the leading cookie pair is kept.
            AddParsed(cookieCollection, header.Split(CookieSeparator).FirstOrDefault());
        }
    }

    // Adds a single "name=value" pair, rejecting the whole pair for reserved attribute names.
    private static void AddParsed(this CookieCollection cookieCollection, string pair)
    {
        if (string.IsNullOrWhiteSpace(pair))
        {
            return;
        }

        var index = pair.IndexOf(KeyValueSeparator);

        // A negative index means there is no '='. An index of 0 means the name is empty, as in
        // "=x". Both are dropped. Only the first '=' splits, so "t=a=b" gives name "t" and value
        // "a=b".
        if (index <= 0)
        {
            return;
        }

        var name = pair.Substring(0, index).Trim();
        var value = pair.Substring(index + 1).Trim();

        // Rejects names like "Path" or "Expires" when they appear as bare pairs in a cookie
        // string.
        if (name.Length == 0 || ReservedAttributes.Contains(name))
        {
            return;
        }

        // The Cookie constructor and Add can throw on characters cookies do not allow. One bad
        // pair must not stop the remaining pairs from being read.
        try
        {
            cookieCollection.Add(new Cookie(name, value));
        }
        catch (Exception ex) when (ex is CookieException || ex is ArgumentException)
        {
            // Ignore malformed names/values.
        }
    }

    /// <summary>
    /// Produces "a=1; b=2" in collection order. SessionManager compares this string to detect
    /// changes, so the order affects that comparison.
    /// </summary>
    public static string ToKeyValueString(this CookieCollection cookieCollection)
    {
        var cookieValues = cookieCollection.Select(cookie => cookie.ToKeyValuePair());

        return string.Join(CookieJoinSeparator, cookieValues);
    }

    public static string ToKeyValuePair(this Cookie cookie)
    {
        return $"{cookie.Name}{KeyValueSeparator}{cookie.Value}";
    }

    // Renders a cookie as a single Set-Cookie header value (name=value plus Path).
    public static string ToSetCookieString(this Cookie cookie)
    {
        // An empty Path falls back to "/" so the cookie applies to the whole site.
        var path = string.IsNullOrEmpty(cookie.Path) ? "/" : cookie.Path;

        return $"{cookie.ToKeyValuePair()}; Path={path}";
    }

    /// <summary>
    /// Builds a new collection and leaves both inputs untouched. Either argument may be null.
    /// CookieCollection.Add replaces an existing cookie with the same name, domain and path, so on
    /// a clash the cookie from incoming wins.
    /// </summary>
    public static CookieCollection MergeWith(this CookieCollection current, CookieCollection incoming)
    {
        var newCollection = new CookieCollection();

        if (current != null)
        {
            foreach (Cookie item in current)
            {
                newCollection.Add(item);
            }
        }

        if (incoming != null)
        {
            foreach (Cookie item in incoming)
            {
                newCollection.Add(item);
            }
        }

        return newCollection;
    }
}
