/*
 * Writes each log model to the console as one line prefixed with a tag, serialized by
 * Newtonsoft.Json with unquoted property names.
 */
using System;
using System.Net.Http;
using Garsaza.Core.Utilities.Interfaces;
using Garsaza.Core.Utilities.Primitives;
using Newtonsoft.Json;
using OperatingSystem = System.OperatingSystem;


namespace Garsaza.SharedNetwork.Utilities.Logging;

public partial class LoggingProcessor : ILoggingProcessor
{
    public void Log(LogModel model)
    {
        var json = GetJson(model);

        Console.WriteLine("[Garsaza] " + json);
    }

    static string GetJson<TModel>(TModel model)
    {
        var serializer = new JsonSerializer();
        var writer = new System.IO.StringWriter();

        using (var jsonWriter = new JsonTextWriter(writer))
        {
            // Unquoted names make the output JSON-like rather than strict JSON.
            jsonWriter.QuoteName = false;

            serializer.Serialize(jsonWriter, model);
        }

        // Every double quote is backslash-escaped, so {a:"x"} is printed as {a:\"x\"}.
        return writer.ToString().Replace("\"", "\\\"");
    }
}
