/*
 * Holds the status, content and cookies of a reply; the generic subclass stores content in the
 * base property and reads it back cast to its type.
 */
using Garsaza.Net.JsonRPC.Interfaces;
using System.Net;

namespace Garsaza.Net.JsonRPC
{
    public abstract class BaseJRPCResponse : IJRPCResponse
    {
        public ApiActionResult Status { get; set; }
        public virtual IJRPCContent? Content { get; set; } 
        public CookieCollection? Cookies { get; set; }
    }

    public abstract class BaseJRPCResponse<TContent> : BaseJRPCResponse, IJRPCResponse<TContent>
        where TContent : IJRPCContent
    {
        IJRPCContent? IJRPCResponse.Content
        {
            get => Content;
            set => Content = (TContent?)value;
        }
        /// <summary>
        /// Both views share one stored value, so no second copy is kept.
        /// </summary>
        public new TContent? Content { get => (TContent?)base.Content; set => base.Content = value; }
    }
}
