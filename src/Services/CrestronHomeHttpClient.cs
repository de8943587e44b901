/*
 * Wraps the REST API under /cws/api/ on a given host and port: it attaches auth headers, sends GET
 * and POST requests and turns each response into a body string, or an empty string on any failure.
 * GETs go through the helper service; POSTs go through a separate HttpClient on the same handler.
 * CreateRequestOptionsAsync builds the headers for both paths. It also builds a callback that
 * refreshes the key and rewrites those same headers, which PostAsync calls once after a 401 before
 * resending. Callers see problems only as an empty result and in the log, except that a disposed
 * instance throws.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using CrestronHomeController.Interfaces;
using HttpHelpers.Interfaces;
using HttpHelpers.Models;
using HttpHelpers.Services;
using Serilog;
using HttpRequestOptions = HttpHelpers.Models.HttpRequestOptions;

namespace CrestronHomeController.Services
{
    /// <summary>
    /// Implements the controller's client interface; owns the helper service and the POST client
    /// and releases both in Dispose.
    /// </summary>
    public class CrestronHomeHttpClient : ICrestronHomeClient, IDisposable
    {
        private readonly IHttpClientService _httpClientService;
        private readonly HttpClient _postClient;
        private readonly ITokenManager _tokenManager;
        private readonly ILogger _logger;
        /// <summary>
        /// Sent as the auth token header on the "login" endpoint, and on every other endpoint when
        /// no token manager was supplied.
        /// </summary>
        private readonly string _authToken;
        /// <summary>
        /// Set only by Dispose; once set, GetAsync and PostAsync throw before doing anything.
        /// </summary>
        private bool _isDisposed;

        private const string HeaderAuthToken = "Crestron-RestAPI-AuthToken";
        private const string HeaderAuthKey = "Crestron-RestAPI-AuthKey";

        public CrestronHomeHttpClient(
            string ipAddress,
            string port,
            string authToken,
            ITokenManager tokenManager,
            ILogger logger)
        {
            _logger = logger.ForContext<CrestronHomeHttpClient>();
            _authToken = authToken;
            _tokenManager = tokenManager;

            // Both the helper service and the POST client use this one handler, so they share the
            // same certificate callback. The callback accepts whatever certificate the server
            // presents.
            var httpClientHandler = new HttpClientHandler
            {
                ClientCertificateOptions = ClientCertificateOption.Manual,
                ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) => true
            };

            // The trailing slash matters: a relative endpoint such as "rooms" resolves against
            // this base to .../cws/api/rooms rather than replacing the "api" segment.
            var baseUrl = $"https://{ipAddress}:{port}/cws/api/";
            _httpClientService = new HttpClientService(baseUrl, 30, httpClientHandler);

            // Raw POSTs use a dedicated HttpClient sharing the SSL-bypass configuration
            _postClient = new HttpClient(httpClientHandler, disposeHandler: false)
            {
                BaseAddress = new Uri(baseUrl),
                Timeout = TimeSpan.FromSeconds(30)
            };
        }

        public async Task<string> GetAsync(string endpoint)
        {
            // This check sits outside the try, so ObjectDisposedException reaches the caller
            // instead of becoming an empty string.
            if (_isDisposed) throw new ObjectDisposedException(nameof(CrestronHomeHttpClient));

            try
            {
                _logger.Debug("Executing GET request to {Endpoint}", endpoint);

                // May throw UnauthorizedAccessException when the token manager has no key; the
                // first catch turns that into an empty result without an error log.
                var requestOptions = await CreateRequestOptionsAsync(endpoint);

                _logger.Debug("Request options created for {Endpoint}. Headers: {HeaderCount}",
                    endpoint, requestOptions.Headers?.Count ?? 0);

                // The body is requested as object; only RawContent is used afterwards, through
                // HandleResponse.
                var response = await _httpClientService.GetAsync<object>(endpoint, requestOptions).ConfigureAwait(false);

                _logger.Debug("HTTPHelpers response received for {Endpoint}. Success: {IsSuccess}, Status: {StatusCode}",
                    endpoint, response.IsSuccess, response.StatusCode);

                return HandleResponse(response, endpoint);
            }
            catch (UnauthorizedAccessException)
            {
                // No valid auth key available
                return string.Empty;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error executing GET request to {Endpoint}", endpoint);
                return string.Empty;
            }
        }

        public async Task<string> PostAsync(string endpoint, HttpContent content = null)
        {
            if (_isDisposed) throw new ObjectDisposedException(nameof(CrestronHomeHttpClient));

            try
            {
                _logger.Debug("Executing POST request to {Endpoint}", endpoint);

                var requestOptions = await CreateRequestOptionsAsync(endpoint);
                // requestOptions is kept so that a successful refresh in OnUnauthorized, which
                // replaces the auth key inside requestOptions.Headers, is picked up by the second
                // SendPostAsync.
                var response = await SendPostAsync(endpoint, content, requestOptions).ConfigureAwait(false);

                // Retry once after refreshing the token on 401
                if (response.StatusCode == HttpStatusCode.Unauthorized && requestOptions.OnUnauthorized != null)
                {
                    // The callback ignores its argument, so null is passed. It returns false when
                    // the refresh throws or still yields no key; the 401 response then goes on to
                    // HandlePostResponse and is logged there.
                    var retry = await requestOptions.OnUnauthorized(null).ConfigureAwait(false);
                    if (retry)
                    {
                        // The first response is disposed only when it is replaced; otherwise
                        // HandlePostResponse disposes it.
                        response.Dispose();
                        response = await SendPostAsync(endpoint, content, requestOptions).ConfigureAwait(false);
                    }
                }

                return await HandlePostResponse(response, endpoint).ConfigureAwait(false);
            }
            catch (UnauthorizedAccessException)
            {
                return string.Empty;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error executing POST request to {Endpoint}", endpoint);
                return string.Empty;
            }
        }

        private async Task<HttpResponseMessage> SendPostAsync(string endpoint, HttpContent content, HttpRequestOptions options)
        {
            // A new request is built per send, because an HttpRequestMessage cannot be sent twice;
            // this also means headers never accumulate across the retry.
            using var request = new HttpRequestMessage(HttpMethod.Post, endpoint);

            if (content != null)
            {
                request.Content = content;
            }

            if (options.Headers != null)
            {
                foreach (var header in options.Headers)
                {
                    // Header values are added without format validation, so an auth key is sent
                    // exactly as the token manager returned it.
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            try
            {
                return await _postClient.SendAsync(request).ConfigureAwait(false);
            }
            finally
            {
                // Keep the content alive so it can be sent again on retry
                request.Content = null;
            }
        }

        private async Task<string> HandlePostResponse(HttpResponseMessage response, string endpoint)
        {
            // Disposes the response on every path, after the body is read on success.
            using (response)
            {
                var statusCode = (int)response.StatusCode;
                // Any 2xx counts as success: a 204 returns whatever ReadAsStringAsync yields,
                // typically an empty string, which callers cannot tell apart from a failure.
                var isSuccess = statusCode >= 200 && statusCode < 300;

                if (isSuccess)
                {
                    _logger.Debug("POST to {Endpoint} succeeded with status {StatusCode}", endpoint, response.StatusCode);
                    return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }

                // Only the log level and message differ per status; every non-2xx result ends in
                // an empty string.
                switch (response.StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                        _logger.Warning("Unauthorized POST to {Endpoint} - authentication may have failed", endpoint);
                        break;
                    case HttpStatusCode.BadRequest:
                        _logger.Error("Bad POST request to {Endpoint}: {StatusCode} - {Reason}",
                            endpoint, response.StatusCode, response.ReasonPhrase);
                        break;
                    case HttpStatusCode.ServiceUnavailable:
                        _logger.Warning("Service unavailable for POST {Endpoint} - processor may be starting or auth token rejected", endpoint);
                        break;
                    case HttpStatusCode.InternalServerError:
                        _logger.Warning("Internal server error for POST {Endpoint} - processor returned 500 (often transient under load)", endpoint);
                        break;
                    case HttpStatusCode.RequestTimeout:
                        _logger.Warning("POST to {Endpoint} timed out", endpoint);
                        break;
                    default:
                        _logger.Warning("POST to {Endpoint} failed: {StatusCode} - {Reason}",
                            endpoint, response.StatusCode, response.ReasonPhrase);
                        break;
                }

                return string.Empty;
            }
        }

        public async Task<bool> TestConnectionAsync()
        {
            try
            {
                _logger.Debug("Testing connection to rooms endpoint...");

                // GetAsync throws only when disposed; that case is caught below and reported as
                // false.
                var response = await GetAsync("rooms");

                // A valid rooms response must be a JSON payload; anything else
                // (empty string from HandleResponse, or a non-JSON body) is not
                // treated as a successful connection.
                var trimmed = response?.TrimStart();
                // For example, a body of "  [ ... ]" trims to start with '[' and passes, while an
                // HTML error page starting with '<' or an empty 2xx body fails.
                var isConnected = !string.IsNullOrEmpty(trimmed) &&
                                  (trimmed[0] == '{' || trimmed[0] == '[');

                _logger.Debug("Connection test result: {IsConnected}, Response length: {ResponseLength}",
                    isConnected, response?.Length ?? 0);

                return isConnected;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Connection test failed with exception");
                return false;
            }
        }

        private async Task<HttpRequestOptions> CreateRequestOptionsAsync(string endpoint)
        {
            var requestOptions = new HttpRequestOptions();

            // Exact, case-sensitive match: only the literal "login" gets the auth token; "Login"
            // or "/login" would take the auth-key path.
            if (endpoint == "login")
            {
                requestOptions.Headers = new Dictionary<string, string>
                {
                    [HeaderAuthToken] = _authToken
                };
            }
            else
            {
                if (_tokenManager == null)
                {
                    _logger.Warning("No TokenManager available for endpoint {Endpoint}, using auth token instead", endpoint);
                    requestOptions.Headers = new Dictionary<string, string>
                    {
                        [HeaderAuthToken] = _authToken
                    };
                }
                else
                {
                    // An empty or null key aborts the request by throwing, which GetAsync and
                    // PostAsync catch and return as an empty string.
                    var authKey = await _tokenManager.GetValidTokenAsync();
                    if (string.IsNullOrEmpty(authKey))
                    {
                        _logger.Debug("No auth key available for endpoint {Endpoint}; skipping request", endpoint);
                        throw new UnauthorizedAccessException($"No valid authentication key available for endpoint {endpoint}");
                    }

                    requestOptions.Headers = new Dictionary<string, string>
                    {
                        [HeaderAuthKey] = authKey
                    };

                    // The lambda captures requestOptions, so on success it overwrites the key in
                    // the same dictionary that was used for the first attempt. A resend built from
                    // these options then carries the new key.
                    requestOptions.OnUnauthorized = async r =>
                    {
                        _logger.Warning("Unauthorized request to {Endpoint}, refreshing token", endpoint);

                        try
                        {
                            // The refresh runs first, then GetValidTokenAsync reads the key; true
                            // is returned only when that read gives a non-empty key.
                            await _tokenManager.RefreshTokenAsync();
                            var newAuthKey = await _tokenManager.GetValidTokenAsync();

                            if (!string.IsNullOrEmpty(newAuthKey))
                            {
                                requestOptions.Headers[HeaderAuthKey] = newAuthKey;
                                _logger.Debug("Token refreshed successfully for {Endpoint}, retrying request", endpoint);
                                return true;
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, "Failed to refresh token for {Endpoint}", endpoint);
                        }

                        return false;
                    };
                }
            }

            return requestOptions;
        }

        /// <summary>
        /// Generic only so it accepts the helper's wrapper for any payload type; it reads just the
        /// status, RawContent and ErrorMessage.
        /// </summary>
        private string HandleResponse<T>(HttpResponseWrapper<T> response, string endpoint)
        {
            var statusCode = (int)response.StatusCode;
            var isSuccess = statusCode >= 200 && statusCode < 300;

            if (isSuccess)
            {
                _logger.Debug("Request to {Endpoint} succeeded with status {StatusCode}", endpoint, response.StatusCode);
                // A success with no raw content also returns an empty string.
                return response.RawContent ?? string.Empty;
            }

            switch (response.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    _logger.Warning("Unauthorized request to {Endpoint} - authentication may have failed", endpoint);
                    break;
                case HttpStatusCode.BadRequest:
                    _logger.Error("Bad request to {Endpoint}: {StatusCode} - {Error}",
                        endpoint, response.StatusCode, response.ErrorMessage);
                    break;
                case HttpStatusCode.ServiceUnavailable:
                    _logger.Warning("Service unavailable for {Endpoint} - processor may be starting or auth token rejected", endpoint);
                    break;
                case HttpStatusCode.InternalServerError:
                    _logger.Warning("Internal server error for {Endpoint} - processor returned 500 (often transient under load)", endpoint);
                    break;
                case HttpStatusCode.RequestTimeout:
                    _logger.Warning("Request to {Endpoint} timed out", endpoint);
                    break;
                default:
                    _logger.Warning("Request to {Endpoint} failed: {StatusCode} - {Error}",
                        endpoint, response.StatusCode, response.ErrorMessage);
                    break;
            }

            return string.Empty;
        }

        public void Dispose()
        {
            // Makes repeated calls a no-op.
            if (_isDisposed) return;

            // The helper service is disposed only if it implements IDisposable; the interface type
            // alone does not require it.
            if (_httpClientService is IDisposable disposable)
            {
                disposable.Dispose();
            }

            // The POST client was created with disposeHandler: false, so disposing it leaves the
            // shared handler alone.
            _postClient?.Dispose();

            _isDisposed = true;
        }
    }
}
