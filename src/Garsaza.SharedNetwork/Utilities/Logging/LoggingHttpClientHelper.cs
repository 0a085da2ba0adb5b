/*
 * Posts a prepared JSON string through its own static HttpClient, separate from HttpClientHelper's
 * and without its 30-second timeout, so the HttpClient default applies. Failures are printed to
 * the console and returned as null instead of thrown, so callers must null-check the result and
 * dispose a non-null one.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;


namespace Garsaza.SharedNetwork.Utilities.Logging;

public partial class LoggingProcessor
{
    static class LoggingHttpClientHelper
    {
        static readonly HttpClient _httpClient = new HttpClient(); // Creates a single instance of the HttpClient

        public static async Task<HttpResponseMessage> SendPostAsync(string url, string json, Dictionary<string, string> headers = null)
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, url);
                if (headers != null) 
                {
                    foreach (var header in headers) 
                    {
                        // Headers go on the request, not the content, so content headers such as
                        // Content-Type throw here, and the catch turns that into null.
                        request.Headers.Add(header.Key, header.Value);
                    }
                }

                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                return await _httpClient.SendAsync(request).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                return null;
            }
        }
    }
}
