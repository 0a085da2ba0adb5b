/*
 * Pairs a URL with the cookies to use for it.
 */
using Garsaza.Core.Models;
using System.Net;

namespace Garsaza.Core.Models.Web;

public class WebConfig
{
    public string Url { get; init; }

    public CookieCollection Cookies { get; init; }
}
