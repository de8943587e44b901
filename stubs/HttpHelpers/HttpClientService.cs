// A small working replacement for the HttpHelpers library (no package of that name is served):
// only the members that CrestronHomeHttpClient calls.
using System.Net;
using HttpHelpers.Interfaces;
using HttpHelpers.Models;
using HttpRequestOptions = HttpHelpers.Models.HttpRequestOptions;

namespace HttpHelpers.Services;

/// <summary>
/// Sends GETs with the option headers through one HttpClient on the caller's handler, resends once
/// after a 401 when OnUnauthorized answers true, and returns status, reason and body text without
/// reading it into T.
/// </summary>
public class HttpClientService : IHttpClientService, IDisposable
{
    private readonly HttpClient _client;

    public HttpClientService(string baseUrl, int timeoutSeconds, HttpClientHandler handler)
    {
        // The handler is shared with the caller, which disposes it
        _client = new HttpClient(handler, disposeHandler: false)
        {
            BaseAddress = new Uri(baseUrl),
            Timeout = TimeSpan.FromSeconds(timeoutSeconds)
        };
    }

    public async Task<HttpResponseWrapper<T>> GetAsync<T>(string endpoint, HttpRequestOptions options)
    {
        var response = await SendAsync(endpoint, options).ConfigureAwait(false);

        if (response.StatusCode == HttpStatusCode.Unauthorized && options.OnUnauthorized != null
            && await options.OnUnauthorized(response).ConfigureAwait(false))
        {
            response.Dispose();
            response = await SendAsync(endpoint, options).ConfigureAwait(false);
        }

        using (response)
        {
            return new HttpResponseWrapper<T>
            {
                StatusCode = response.StatusCode,
                IsSuccess = response.IsSuccessStatusCode,
                RawContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false),
                ErrorMessage = response.IsSuccessStatusCode ? null : response.ReasonPhrase
            };
        }
    }

    private async Task<HttpResponseMessage> SendAsync(string endpoint, HttpRequestOptions options)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, endpoint);

        foreach (var header in options.Headers ?? new Dictionary<string, string>())
        {
            request.Headers.TryAddWithoutValidation(header.Key, header.Value);
        }

        return await _client.SendAsync(request).ConfigureAwait(false);
    }

    public void Dispose() => _client.Dispose();
}
