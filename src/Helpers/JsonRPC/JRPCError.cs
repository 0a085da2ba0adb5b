/*
 * Maps the error object of a JSON-RPC reply, including a nested data block with name, debug text,
 * message and arguments.
 */
using Newtonsoft.Json;
using System.Net;

namespace Garsaza.Net.JsonRPC
{
    public class JRPCError
    {
        /// <summary>
        /// The numeric "code" is held as HttpStatusCode even when it matches no named member.
        /// </summary>
        [JsonProperty("code")]
        public HttpStatusCode StatusCode { get; set; }
        [JsonProperty("message")]
        public string? Message { get; set; }
        [JsonProperty("data")]
        public Data? ErrorData { get; set; }

        public class Data
        {
            [JsonProperty("name")]
            public string? Name { get; set; }
            [JsonProperty("debug")]
            public string? Debug { get; set; }
            [JsonProperty("message")]
            public string? Message { get; set; }
            [JsonProperty("arguments")]
            public string[]? Arguments { get; set; }
        }
    }
}
