/*
 * Shapes of a JSON-RPC reply body, with an untyped result plus typed forms for a single value or
 * an array.
 */
using Newtonsoft.Json;
using System;

namespace Garsaza.Net.JsonRPC.Interfaces
{
    public interface IJRPCContent
    {
        string? Version { get; set; }
        object? Result { get; set; }
        JRPCError? Error { get; set; }
    }

    public interface IJRPCContent<TResult> : IJRPCContent
    {
        new TResult? Result { get; set; }
    }

    public interface IJRPCArrayContent<TResult> : IJRPCContent
    {
        new TResult?[]? Result { get; set; }
    }
}
