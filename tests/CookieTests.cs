/*
 * Checks the cookie extensions: string parsing drops attributes and nameless pairs, Set-Cookie
 * parsing keeps only each header's first pair, and merging lets incoming values win.
 */
using System.Net;
using Garsaza.Core.Extensions;

namespace Garsaza.Tests;

public class CookieTests
{
    static CookieCollection Of(string s) { var c = new CookieCollection(); c.ReadFromString(s); return c; }

    [Fact]
    public void ReadFromString_DropsAttributesAndMalformedPairs() =>
        Assert.Equal("a=1; b=2", Of("a=1; Path=/; httponly=x; Expires=Wed; Max-Age=9; HttpOnly; =v;  =w; b=2").ToKeyValueString());

    [Fact]
    public void ReadFromSetCookieHeaders_KeepsLeadingPairOnly()
    {
        var c = new CookieCollection();
        // The empty header adds nothing, and y=2 is dropped because it follows the first pair.
        c.ReadFromSetCookieHeaders(new[] { "session_id=abc; Path=/; HttpOnly", "", "x=1; Domain=d; y=2" });
        Assert.Equal("session_id=abc; x=1", c.ToKeyValueString());
    }

    [Fact]
    public void MergeWith_IncomingWins() =>
        Assert.Equal("a=1; b=3; c=4", Of("a=1; b=2").MergeWith(Of("b=3; c=4")).ToKeyValueString());
}
