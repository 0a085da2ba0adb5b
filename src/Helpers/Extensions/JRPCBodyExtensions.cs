/*
 * Wraps any request body in a JSON-RPC request envelope as its params, leaving the version at its
 * default.
 */
using Garsaza.Net.JsonRPC;

namespace Garsaza.Net.Extensions
{
    public static class JRPCBodyExtensions
    {
        public static JRPCRequest<TBody> ToRequest<TBody>(this TBody body)
            where TBody : JRPCRequestBody
        {
            return new JRPCRequest<TBody> { Parameters = body };
        }
    }
}
