/*
 * Envelope sent for a call: the body goes under "params" and "jsonrpc" defaults to "2.0".
 */
namespace Garsaza.Net.JsonRPC
{
    using Newtonsoft.Json;

    public class JRPCRequest<T>
    {
        [JsonProperty("params")]
        public T? Parameters { get; set; }
        [JsonProperty("jsonrpc")]
        public string Version { get; set; } = "2.0";
    }
}
