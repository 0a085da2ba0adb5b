/*
 * Concrete reply bodies for one result or an array of results, mapped from "jsonrpc", "result" and
 * "error"; the untyped Result on each bridges to the typed property by casting.
 */
using Garsaza.Net.JsonRPC.Interfaces;
using Newtonsoft.Json;
using System;

namespace Garsaza.Net.JsonRPC
{
    public class JRPCContent<TResult> : IJRPCContent<TResult>
    {
        [JsonProperty("jsonrpc")]
        public string? Version { get; set; }

        object? IJRPCContent.Result
        {
            get => this.Result;
            // Casts, so a value of another type makes the setter throw.
            set => this.Result = (TResult)value;
        }

        [JsonProperty("result")]
        public TResult? Result { get; set; }

        [JsonProperty("error")]
        public JRPCError? Error { get; set; }
    }

    public class JRPCArrayContent<TResult> : IJRPCArrayContent<TResult>
    {
        [JsonProperty("jsonrpc")]
        public string? Version { get; set; }

        /// <summary>
        /// Kept out of JSON so only the typed array maps to "result".
        /// </summary>
        [JsonIgnore]
        object? IJRPCContent.Result
        {
            get => this.Result;
            set => this.Result = (TResult[])value;
        }

        [JsonProperty("result")]
        public TResult?[]? Result { get; set; }

        [JsonProperty("error")]
        public JRPCError? Error { get; set; }
    }
}
