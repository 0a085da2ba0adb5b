/*
 * Sends JSON POST requests through one process-wide HttpClient created on first use with a
 * 30-second timeout. PostAsync serializes any object with Newtonsoft.Json into a UTF-8
 * application/json body, optionally adds content headers, then passes it to ExecuteRequest, which
 * sends it and disposes the request message while leaving the response for the caller to dispose.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;


namespace Garsaza.SharedNetwork.Utilities;

internal static class HttpClientHelper
{
	/// <summary>
	/// Lazy&lt;T&gt; defaults to thread-safe creation, so concurrent first calls still produce a
	/// single shared client.
	/// </summary>
	private static Lazy<HttpClient> _lazyBaseHttpClient = new Lazy<HttpClient>(BaseHttpClientFactory);
	public static HttpClient BaseHttpClient => _lazyBaseHttpClient.Value;


	public static async Task<HttpResponseMessage> PostAsync(
		string url,
		object request,
		CancellationToken? cancellationToken = null)
	{
		// Passing null for headers selects the four-parameter overload with no extra headers.
		return await PostAsync(url, request, null, cancellationToken);
	}

	public static async Task<HttpResponseMessage> PostAsync(
		string url,
		object request,
		Dictionary<string, string>? headers = null,
		CancellationToken? cancellationToken = null)
	{
		var json = JsonConvert.SerializeObject(request);
		var requestMessage = new HttpRequestMessage(HttpMethod.Post, url);

		requestMessage.Content = new StringContent(json, Encoding.UTF8, "application/json");

		if (headers != null) 
		{
			foreach (var header in headers) 
			{
				// Headers go on the content, so only content-level names are accepted;
				// HttpContentHeaders.Add throws for request-level names such as Authorization.
				requestMessage.Content.Headers.Add(header.Key, header.Value);
			}
		}

		return await ExecuteRequest(BaseHttpClient, requestMessage, cancellationToken);
	}

	/*	High-level functionality end */

	/*	Low-level functionality begin */

	static async Task<HttpResponseMessage> ExecuteRequest(
		HttpClient httpClient,
		HttpRequestMessage requestMessage,
		CancellationToken? cancellationToken = null)
	{
		HttpResponseMessage output;

		try
		{
			// Without a token, only the client's 30-second timeout can end a stalled request.
			if (cancellationToken.HasValue) 
			{
				output = await httpClient.SendAsync(
						requestMessage,
						cancellationToken.Value)
					.ConfigureAwait(false);
			} 
			else 
			{
				output = await httpClient.SendAsync(requestMessage)
					.ConfigureAwait(false);
			}
		}
		finally
		{
			// Runs whether the send succeeds, fails or is cancelled; exceptions still propagate to
			// the caller.
			requestMessage.Dispose();
		}

		return output;
	}

	static HttpClient BaseHttpClientFactory()
	{
		return new HttpClient
		{
			Timeout = TimeSpan.FromSeconds(30)
		};
	}

	/*	Low-level functionality end */
}
