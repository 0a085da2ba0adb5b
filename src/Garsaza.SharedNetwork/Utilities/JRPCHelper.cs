/*
 * Performs JRPC calls over HTTP POST and folds every outcome into a response object instead of
 * throwing. Each Request method sends through HttpClientHelper, reads the body as a string,
 * deserializes it into a content wrapper, then derives Status from the HTTP code and any Error in
 * the content and copies Set-Cookie headers into Cookies. Any exception along the way is printed
 * to the console, mapped to a Status by its type, and breaks into an attached debugger; Content
 * keeps whatever was assigned before the failure.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Garsaza.Core.Extensions;
using Garsaza.Net;
using Garsaza.Net.Extensions;
using Garsaza.Net.JsonRPC;
using Garsaza.Net.JsonRPC.Interfaces;
using Newtonsoft.Json;


namespace Garsaza.SharedNetwork.Utilities;

public static class JRPCHelper
{
    /// <summary>
    /// Default settings built once in the static constructor and shared by every Deserialize call.
    /// </summary>
    private static readonly JsonSerializerSettings CustomSerializerSettings;
    private const string CookieHeaderKey = "Set-Cookie";

    static JRPCHelper()
    {
        CustomSerializerSettings = new JsonSerializerSettings();
    }

    public static async Task<JRPCResponse<TResponseBody>> RequestObject<TRequestBody, TResponseBody>(
        string url,
        TRequestBody requestBody,
        CancellationToken? cancellationToken = null)
        where TRequestBody : JRPCRequestBody
    {
        var output = new JRPCResponse<TResponseBody>();

        try
        {
            using var response = await ExecuteRequest(url, requestBody, cancellationToken).ConfigureAwait(false);
            var json = await ReadContentAsJson(response.Content, cancellationToken).ConfigureAwait(false);

            // A body that is not valid JSON makes DeserializeObject throw, which ends in
            // HandleException with UnknownFailure even when the HTTP status was 200.
            output.Content = Deserialize<JRPCContent<TResponseBody>>(json);
            // Runs only after deserialization succeeds, so an unparseable body never has its HTTP
            // status or cookies recorded.
            EnrichResponse(output, response);
        }
        catch (Exception exception)
        {
            HandleException(output, exception);
        }

        return output;
    }

    public static async Task<JRPCArrayResponse<TResponseBody>> RequestArray<TRequestBody, TResponseBody>(
        string url,
        TRequestBody requestBody,
        CancellationToken? cancellationToken = null)
        where TRequestBody : JRPCRequestBody
    {
        var output = new JRPCArrayResponse<TResponseBody>();

        try
        {
            using var response = await ExecuteRequest(url, requestBody, cancellationToken).ConfigureAwait(false);
            var json = await ReadContentAsJson(response.Content, cancellationToken).ConfigureAwait(false);

            output.Content = Deserialize<JRPCArrayContent<TResponseBody>>(json);
            EnrichResponse(output, response);
        }
        catch (Exception exception)
        {
            HandleException(output, exception);
        }

        return output;
    }

    /// <summary>
    /// For endpoints without parameters: the posted body is an empty JSON object, not a ToRequest
    /// result.
    /// </summary>
    public static async Task<JRPCArrayResponse<TResponseBody>> RequestArray<TResponseBody>(string url, CancellationToken? cancellationToken = null)
    {
        var output = new JRPCArrayResponse<TResponseBody>();

        try
        {
            using var response = await ExecuteRequest(url, cancellationToken).ConfigureAwait(false);
            var json = await ReadContentAsJson(response.Content, cancellationToken).ConfigureAwait(false);

            output.Content = Deserialize<JRPCArrayContent<TResponseBody>>(json);
            EnrichResponse(output, response);
        }
        catch (Exception exception)
        {
            HandleException(output, exception);
        }

        return output;
    }

    public static async Task<HttpResponseMessage> ExecuteRequest<TRequestBody>(
        string url,
        TRequestBody requestBody,
        CancellationToken? cancellationToken = null)
        where TRequestBody : JRPCRequestBody
    {
        // The object returned by ToRequest, not requestBody itself, is what gets serialized and
        // posted.
        var request = requestBody.ToRequest();
        return await HttpClientHelper.PostAsync(url, request, cancellationToken);
    }

    public static async Task<HttpResponseMessage> ExecuteRequest(
        string url,
        CancellationToken? cancellationToken = null)
    {
        return await HttpClientHelper.PostAsync(url, new object(), cancellationToken);
    }

    static async Task<string> ReadContentAsJson(HttpContent content, CancellationToken? cancellationToken)
    {
        // The token, when given, is passed on so cancellation also covers reading the body.
        if (cancellationToken.HasValue)
        {
            return await content.ReadAsStringAsync(cancellationToken.Value);
        }
        
        return await content.ReadAsStringAsync();
    }

    static TContent Deserialize<TContent>(string json)
    {
        return JsonConvert.DeserializeObject<TContent>(json, CustomSerializerSettings);
    }

    /// <summary>
    /// Only 200 OK with no Error in the content counts as Success; for example 201 Created gives
    /// NetworkRequestFailed, and so does 200 with an Error object.
    /// </summary>
    static void EnrichResponse(IJRPCResponse response, HttpResponseMessage httpResponse)
    {
        ArgumentNullException.ThrowIfNull(response);

        response.Status = httpResponse.StatusCode == HttpStatusCode.OK ?
            ApiActionResult.Success :
            ApiActionResult.NetworkRequestFailed;

        if (response.Content != null)
        {
            response.Status = response.Content.Error != null ? ApiActionResult.NetworkRequestFailed : response.Status;
        }

        // Assigned on every successful read, becoming null when no Set-Cookie header is present.
        response.Cookies = GetCookiesFromResponseHeader(httpResponse.Headers);
    }

    /// <summary>
    /// Called from every catch block in this class; the debugger break happens only with a debugger
    /// attached, so normal runs just return the response.
    /// </summary>
    static void HandleException(BaseJRPCResponse response, Exception exception)
    {
        Console.WriteLine(exception);

        EnrichResponse(response, exception);

        if (Debugger.IsAttached)
        {
            Debugger.Break();
        }
    }

    static void EnrichResponse(BaseJRPCResponse response, Exception exception)
    {
        // A TaskCanceledException without an inner TimeoutException counts as caller cancellation;
        // an HttpClient timeout, which carries an inner TimeoutException, falls through to
        // UnknownFailure, like serialization and all other errors, while HttpRequestException and
        // WebException map to NetworkRequestFailed.
        response.Status = exception is TaskCanceledException { InnerException: not TimeoutException } ? ApiActionResult.RequestCancelled
            : exception is HttpRequestException || exception is WebException ? ApiActionResult.NetworkRequestFailed
                : exception is JsonSerializationException ? ApiActionResult.UnknownFailure
                    : ApiActionResult.UnknownFailure;
    }

    /// <summary>
    /// Returns null rather than an empty collection when the header is absent or yields no cookies,
    /// so callers must null-check Cookies.
    /// </summary>
    static CookieCollection GetCookiesFromResponseHeader(HttpResponseHeaders headers)
    {
        if (!headers.TryGetValues(CookieHeaderKey, out var setCookieHeaders))
        {
            return null;
        }

        var cookies = new CookieCollection();
        cookies.ReadFromSetCookieHeaders(setCookieHeaders);

        return cookies.Count != 0 ? cookies : null;
    }
}
