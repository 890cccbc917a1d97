/*
 * Sends authenticated HTTP calls to the Anypoint CloudHub API and turns each result into an
 * ApiResponse instead of throwing. Every public request method appends its path to a base URI
 * fixed in the constructor and goes through SendRequest. SendRequest picks a named HttpClient,
 * gets an authorization header through GetToken, and adds the organization and environment
 * headers, plus an XSRF header for CloudHub 1. GetToken caches one access token and its expiry in
 * instance fields, so later calls reuse it until the expiry passes. CloudHub 2.0 fetches tokens
 * with a form-encoded client-credentials request; the other path posts JSON, either as client
 * credentials or as a username/password login that may also yield an XSRF cookie.
 */
using MuleConnectionManagers.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace MuleConnectionManagers.Managers;

/// <summary>
/// Manages connections to CloudHub applications.
/// </summary>
public class CloudHubConnectionManager
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly string _authId;
    private readonly string _authSecret;
    private readonly string _environment;
    private readonly bool _isEUPanel;
    private readonly string _environmentId;
    /// <summary>
    /// Login name used for password login and for the Basic authentication fallback; set once in
    /// the constructor to the auth id, optionally with an environment suffix.
    /// </summary>
    private readonly string _fullUserName;
    private readonly string _organizationId;
    private readonly bool _useConnectedApps;
    private readonly bool _isCloudHub2;
    private readonly bool _useProxy;

    private readonly string? _proxyUri;
    private readonly int? _proxyPort;
    private readonly ICredentials? _proxyCredential;
    private readonly string _defaultCloudHubBaseUri = "https://anypoint.mulesoft.com/cloudhub/api/v2/";
    private readonly string _defaultEuPanelCloudHubBaseUri = "https://eu1.anypoint.mulesoft.com/cloudhub/api/v2/";
    /// <summary>
    /// Format string filled with the organization id and then the environment id in the
    /// constructor; unlike the CloudHub 1 URIs it has no trailing slash, so appended paths must
    /// supply their own separator.
    /// </summary>
    private readonly string _defaultCloudHub2BaseUri = "https://anypoint.mulesoft.com/amc/application-manager/api/v2/organizations/{0}/environments/{1}/deployments";
    private readonly string _defaultEuPanelCloudHub2BaseUri = "https://eu1.anypoint.mulesoft.com/amc/application-manager/api/v2/organizations/{0}/environments/{1}/deployments";
    private string _baseUri;
    /// <summary>
    /// Cached token shared by every request of this instance; null means none is held or the cached
    /// one has expired.
    /// </summary>
    private string? _access_token;
    /// <summary>
    /// Value taken from an XSRF cookie on the JSON login response; CloudHub 1 requests send it as
    /// an empty header until a login has set it.
    /// </summary>
    private string? _xsrf_token;
    /// <summary>
    /// Starts at DateTime.MinValue so the first GetToken call treats the cache as expired and
    /// requests a token.
    /// </summary>
    private DateTime _access_token_expires = DateTime.MinValue;

    /// <summary>
    /// Connection timeout in seconds.
    /// </summary>
    public int? Timeout { get; set; }

    /// <summary>
    /// Initializes a new instance of <see cref="CloudHubConnectionManager"/>.
    /// </summary>
    /// <param name="httpClientFactory">The HTTP client factory. Required for proper HttpClient lifecycle management.</param>
    /// <param name="authId">The Anypoint Platform username or OAuth client_id.</param>
    /// <param name="authSecret">The Anypoint Platform password or OAuth client_secret.</param>
    /// <param name="organizationId">Organization Id of the environment to be targeted.</param>
    /// <param name="environmentId">Environment Id of the organization to be targeted.</param>
    /// <param name="baseUri">Base URL of the Anypoint Platform.</param>
    /// <param name="environment">Target environment suffix appended to the login name.</param>
    /// <param name="isEuPanel">True if the EU panel is to be targeted.</param>
    /// <param name="useProxy">True if an HTTP proxy server is used.</param>
    /// <param name="proxyUri">Url of the HTTP proxy server. (Port used can be included in the Uri).</param>
    /// <param name="proxyPort">Port used by the HTTP proxy server.</param>
    /// <param name="proxyCredential">Credentials for the HTTP proxy server.</param>
    /// <param name="useConnectedApps">True if OAuth 2.0 Client Credentials flow is used (otherwise legacy cookie login). Ignored when <paramref name="isCloudHub2"/> is true.</param>
    /// <param name="isCloudHub2">True if CloudHub 2.0 (AMC Application Manager) endpoints and Bearer token auth are used.</param>
    public CloudHubConnectionManager(IHttpClientFactory httpClientFactory, string authId, string authSecret,
        string organizationId, string environmentId, string? baseUri = null, string? environment = null, bool isEuPanel = false, bool useProxy = false, string? proxyUri = null, int? proxyPort = null,
        ICredentials? proxyCredential = null, bool useConnectedApps = false, bool isCloudHub2 = false)
    {
        _httpClientFactory = httpClientFactory;
        // Null keeps each created client's own timeout; SendRequest and both token methods
        // override it only when a value is set.
        Timeout = null;
        _authId = authId;
        _authSecret = authSecret;
        _organizationId = organizationId;
        _environmentId = environmentId;
        _baseUri = baseUri ?? string.Empty;
        _environment = environment!;
        _isEUPanel = isEuPanel;
        _useConnectedApps = useConnectedApps;
        _isCloudHub2 = isCloudHub2;
        _proxyUri = proxyUri;
        _proxyPort = proxyPort;
        _proxyCredential = proxyCredential;
        _useProxy = useProxy;
        // A caller-supplied base URI is used as given, whatever the version flag; only a null or
        // empty one is replaced by a default chosen by version and panel.
        if (string.IsNullOrEmpty(_baseUri))
        {
            if (_isCloudHub2)
            {
                // For organization "o1" and environment "e1" this yields
                // ".../organizations/o1/environments/e1/deployments".
                _baseUri = string.Format(isEuPanel ? _defaultEuPanelCloudHub2BaseUri : _defaultCloudHub2BaseUri, _organizationId, _environmentId);
            }
            else
            {
                _baseUri = isEuPanel ? _defaultEuPanelCloudHubBaseUri : _defaultCloudHubBaseUri;
            }
        }
        _fullUserName = _authId;
        // The suffix applies only to CloudHub 1 on the non-EU panel with a non-empty environment:
        // auth id "ops" and environment "qa" give "ops@qa", while the EU panel keeps "ops".
        if (!_isCloudHub2 && !string.IsNullOrEmpty(_environment) && !_isEUPanel)
        {
            _fullUserName = _authId + "@" + _environment;
        }
    }

    /// <summary>
    /// Targets the base URI itself, which for CloudHub 2.0 is the deployments collection of the
    /// configured organization and environment.
    /// </summary>
    public ApiResponse GetRequest()
    {
        return SendRequest(_baseUri, null, HttpMethod.Get);
    }

    public ApiResponse GetRequest(string requestUri)
    {
        return SendRequest(_baseUri + requestUri, null, HttpMethod.Get);
    }

    public ApiResponse PostRequest(string requestUri, string data)
    {
        return SendRequest(_baseUri + requestUri, data, HttpMethod.Post);
    }

    public ApiResponse PUTRequest(string requestUri, string data)
    {
        return SendRequest(_baseUri + requestUri, data, HttpMethod.Put);
    }

    public ApiResponse PatchRequest(string requestUri, string data)
    {
        return SendRequest(_baseUri + requestUri, data, HttpMethod.Patch);
    }

    /// <summary>
    /// Transport and HTTP failures never propagate. The response starts as 200 and is then
    /// overwritten by the server status, by 401 when a CloudHub 2.0 token cannot be obtained, or by
    /// a status derived from the caught exception.
    /// </summary>
    private ApiResponse SendRequest(string requestUri, string? data, HttpMethod method)
    {
        var apiResponse = new ApiResponse { StatusCode = HttpStatusCode.OK };

        try
        {
            // The client name is chosen from the version and proxy flags; what handler or proxy
            // each name carries is decided where the factory is configured.
            var clientName = _isCloudHub2
                ? (_useProxy ? "MuleCloudHub2Proxy" : "MuleCloudHub2")
                : (_useProxy ? "MuleCloudHubProxy" : "MuleCloudHub");

            using var client = _httpClientFactory.CreateClient(clientName);
            // Timeout is read on every call, so a change takes effect on the next request.
            if (Timeout.HasValue)
                client.Timeout = TimeSpan.FromSeconds(Timeout.Value);

            string authorizationHeader;
            if (_isCloudHub2)
            {
                // CloudHub 2.0 has no fallback: without a token the request is not sent, and the
                // 401 body states the cause.
                if (!GetToken(out string cloudHub2Token))
                {
                    apiResponse.StatusCode = HttpStatusCode.Unauthorized;
                    apiResponse.Body = "CloudHub 2.0: Failed to acquire access token. Check client_id and client_secret.";
                    return apiResponse;
                }
                authorizationHeader = "Bearer " + cloudHub2Token;
            }
            else
            {
                // For CloudHub 1, GetToken returns false only after a failed password login; the
                // request then falls back to Basic authentication with the same login name and
                // secret.
                if (GetToken(out string token))
                {
                    authorizationHeader = "bearer " + token;
                }
                else
                {
                    var encoding = System.Text.Encoding.UTF8;
                    var usernamePassword = _fullUserName + ":" + _authSecret;
                    // For login name "ops@qa" and secret "pw", the header is "Basic " followed by
                    // the base64 of the UTF-8 bytes of "ops@qa:pw".
                    var toBase64 = Convert.ToBase64String(encoding.GetBytes(usernamePassword));
                    authorizationHeader = "Basic " + toBase64;
                }
            }

            using var request = new HttpRequestMessage(method, requestUri);
            if (!string.IsNullOrEmpty(data))
                request.Content = new StringContent(data, Encoding.UTF8, "application/json");

            // TryAddWithoutValidation skips header format checks, so the token and ids are sent
            // exactly as stored.
            request.Headers.TryAddWithoutValidation("Authorization", authorizationHeader);
            request.Headers.TryAddWithoutValidation("X-ANYPNT-ENV-ID", _environmentId);
            request.Headers.TryAddWithoutValidation("X-ANYPNT-ORG-ID", _organizationId);
            if (!_isCloudHub2)
                request.Headers.TryAddWithoutValidation("XSRF-TOKEN", _xsrf_token ?? string.Empty);

            // Send is the synchronous HttpClient call, and the body is read by blocking on the
            // async reader, so the calling thread waits for the whole exchange.
            using var response = client.Send(request);
            apiResponse.StatusCode = response.StatusCode;
            apiResponse.Body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        }
        catch (HttpRequestException ex)
        {
            apiResponse.Exception = ex;
            // An HttpRequestException carries a status only when the server answered; connection
            // failures have none and are reported as 500.
            apiResponse.StatusCode = ex.StatusCode ?? HttpStatusCode.InternalServerError;
        }
        catch (TaskCanceledException ex) when (ex.InnerException is TimeoutException)
        {
            // HttpClient reports its own timeout as a TaskCanceledException whose inner exception
            // is a TimeoutException, which maps to 408; other cancellations reach the generic
            // handler and become 500.
            apiResponse.Exception = ex;
            apiResponse.StatusCode = HttpStatusCode.RequestTimeout;
        }
        catch (Exception ex)
        {
            apiResponse.Exception = ex;
            apiResponse.StatusCode = HttpStatusCode.InternalServerError;
        }

        return apiResponse;
    }

    /// <summary>
    /// Returns the cached token while it is unexpired; otherwise it fetches a new one and stores
    /// the token and its expiry for later calls. CloudHub 2.0 is handed to GetTokenCloudHub2, and
    /// the other path posts the JSON body built by GetAuthDetails.
    /// </summary>
    internal bool  GetToken(out string access_token)
    {
        // A passed expiry clears the cache, so the check below falls through to a fresh request.
        if (DateTime.Now >= _access_token_expires)
        {
            _access_token = null;
        }
        if (_access_token != null)
        {
            access_token = _access_token;
            return true;
        }

        if (_isCloudHub2)
        {
            return GetTokenCloudHub2(out access_token);
        }

        GetAuthDetails(out string requestUri, out string data);
        try
        {
            using var client = _httpClientFactory.CreateClient("MuleAuth");
            if (Timeout.HasValue)
                client.Timeout = TimeSpan.FromSeconds(Timeout.Value);

            using var request = new HttpRequestMessage(HttpMethod.Post, requestUri);
            if (!string.IsNullOrEmpty(data))
            {
                request.Content = new StringContent(data, Encoding.UTF8, "application/json");
            }

            using var response = client.Send(request);
            var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            // For a header "XSRF-TOKEN=abc; Path=/", the first part contains XSRF and '=', and
            // kv[1] yields "abc". The break leaves only the inner loop, so a later XSRF cookie
            // header overwrites an earlier value.
            if (response.Headers.TryGetValues("Set-Cookie", out var setCookies))
            {
                foreach (var header in setCookies)
                {
                    if (header.Contains("XSRF"))
                    {
                        var parts = header.Split(';');
                        foreach (var part in parts)
                        {
                            if (part.Contains("XSRF") && part.Contains('='))
                            {
                                var kv = part.Split('=');
                                if (kv.Length >= 2)
                                {
                                    _xsrf_token = kv[1];
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Both the client-credentials reply and the password login reply carry the token.
            var parsed = JsonConvert.DeserializeObject<AccessTokenResponse>(content);
            // A missing or whitespace-only token counts as failure and leaves the cache empty.
            if (parsed != null && !string.IsNullOrWhiteSpace(parsed.AccessToken))
            {
                _access_token = parsed.AccessToken;
                access_token = _access_token;
                _access_token_expires = SetTokenExpirationTime(parsed);
                return true;
            }
        }
        catch (Exception e)
        {
            // Any failure, including a JSON parse error, is only traced and ends in the failure
            // return below.
            Trace.WriteLine(e.Message);
        }

        access_token = null!;
        // On failure the result equals the connected-apps flag. Password login returns false, so
        // SendRequest uses Basic authentication; client credentials return true, so SendRequest
        // does not fall back.
        return _useConnectedApps;
    }

    /// <summary>
    /// Sends the client-credentials fields form-encoded. Unlike the JSON path, it checks for a
    /// success status before parsing, and every failure returns false, which makes SendRequest
    /// answer 401.
    /// </summary>
    private bool GetTokenCloudHub2(out string access_token)
    {
        GetCloudHub2AuthDetails(out string requestUri, out HttpContent content);
        try
        {
            using var client = _httpClientFactory.CreateClient("MuleAuth");
            if (Timeout.HasValue)
                client.Timeout = TimeSpan.FromSeconds(Timeout.Value);

            using var request = new HttpRequestMessage(HttpMethod.Post, requestUri);
            // GetCloudHub2AuthDetails creates the content anew on each call, and it is disposed
            // together with the request.
            request.Content = content;

            using var response = client.Send(request);
            var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
            {
                Trace.WriteLine($"CloudHub 2.0 token request failed. Status: {response.StatusCode}, Body: {body}");
                access_token = null!;
                return false;
            }

            var parsed = JsonConvert.DeserializeObject<AccessTokenResponse>(body);
            if (parsed != null && !string.IsNullOrWhiteSpace(parsed.AccessToken))
            {
                _access_token = parsed.AccessToken;
                access_token = _access_token;
                _access_token_expires = SetTokenExpirationTime(parsed);
                return true;
            }

            Trace.WriteLine("CloudHub 2.0 token response did not contain access_token. Body: " + body);
        }
        catch (Exception e)
        {
            Trace.WriteLine("CloudHub 2.0 token request exception: " + e.Message);
        }

        access_token = null!;
        return false;
    }

    /// <summary>
    /// Set or reset the expiration time for the acquired token.
    /// </summary>
    /// <param name="accessTokenResponse"></param>
    /// <returns>The expiration date/time for the acquired token.</returns>
    private DateTime SetTokenExpirationTime(AccessTokenResponse accessTokenResponse)
    {
        double offSetSeconds;
        // Mulesoft OAuth token lasts 24 hours from the moment it is issued, we subtract an hour.
        if (!_useConnectedApps && !_isCloudHub2)
            return DateTime.Now.AddHours(23);
        // For client credentials and CloudHub 2.0 the lifetime is expires_in minus five minutes,
        // so expires_in 3600 gives an expiry 3300 seconds from now. The subtraction is lifted over
        // int?, so a missing expires_in reaches the 3000-second fallback.
        offSetSeconds = accessTokenResponse.ExpiresIn - 300 ?? 3000;
        return DateTime.Now.AddSeconds(offSetSeconds);
    }

    /// <summary>
    /// Builds the login body and endpoint for the non-CloudHub 2.0 path. Connected apps send client
    /// credentials to the OAuth token endpoint; otherwise username and password go to the accounts
    /// login endpoint, on the EU or default host according to the panel flag.
    /// </summary>
    private void GetAuthDetails(out string requestUri, out string data)
    {
        if (_useConnectedApps)
        {
            data = JsonConvert.SerializeObject(new
            {
                client_id = _authId,
                client_secret = _authSecret,
                grant_type = "client_credentials"
            });
            requestUri = _isEUPanel
                ? "https://eu1.anypoint.mulesoft.com/accounts/api/v2/oauth2/token"
                : "https://anypoint.mulesoft.com/accounts/api/v2/oauth2/token";
            return;
        }

        // The username here includes any environment suffix added in the constructor.
        data = JsonConvert.SerializeObject(new { username = _fullUserName, password = _authSecret! });
        requestUri = _isEUPanel
            ? "https://eu1.anypoint.mulesoft.com/accounts/login"
            : "https://anypoint.mulesoft.com/accounts/login";
    }

    /// <summary>
    /// Uses the same OAuth endpoint as the connected-apps path, but the fields are sent
    /// form-encoded rather than as JSON.
    /// </summary>
    private void GetCloudHub2AuthDetails(out string requestUri, out HttpContent content)
    {
        requestUri = _isEUPanel
            ? "https://eu1.anypoint.mulesoft.com/accounts/api/v2/oauth2/token"
            : "https://anypoint.mulesoft.com/accounts/api/v2/oauth2/token";
        content = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            { "grant_type", "client_credentials" },
            { "client_id", _authId! },
            { "client_secret", _authSecret! }
        });
    }
}
