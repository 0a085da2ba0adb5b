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
                if (headers != null) 
                {
                    foreach (var header in headers) 
                    {
                        _httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
                    }
                }

                var httpContent = new StringContent(json, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync(url, httpContent).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                return null;
            }
        }
    }
}
