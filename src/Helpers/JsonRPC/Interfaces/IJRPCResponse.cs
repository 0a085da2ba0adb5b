/*
 * Describes a call's outcome as status, JSON-RPC content and cookies, with a generic form that
 * narrows the content type.
 */
using System.Net;

namespace Garsaza.Net.JsonRPC.Interfaces
{

    public interface IJRPCResponse
    {
        ApiActionResult Status { get; set; }
        IJRPCContent? Content { get; set; }
        CookieCollection? Cookies { get; set; }
    }

    public interface IJRPCResponse<TContent> : IJRPCResponse
        where TContent : IJRPCContent
    {
        new TContent? Content { get; set; }

        /// <summary>
        /// Bridges to the typed Content, and the setter casts.
        /// </summary>
        IJRPCContent? IJRPCResponse.Content
        {
            get => Content;
            set => Content = (TContent?)value;
        }
    }
}
