/*
 * Sends authenticated HTTP calls to the Anypoint hybrid server API and the monitoring query API,
 * returning each outcome as an ApiResponse instead of throwing. Hybrid paths are appended to a
 * base URI, and monitoring paths to a monitoring URI scoped to the organization and environment;
 * both are fixed in the constructor. Every request goes through SendRequest, which asks GetToken
 * for a bearer token. GetToken caches the token and its expiry in instance fields and, on a
 * password login, may also capture an XSRF cookie value. When GetToken reports failure, the
 * request is sent with Basic authentication instead.
 */
using MuleConnectionManagers.Models;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace MuleConnectionManagers.Managers;

/// <summary>
/// Manages connections to Hybrid Server.
/// </summary>
public class HybridConnectionManager
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly string _authId;
    private readonly string _authSecret;
    private readonly string _environment;
    private readonly bool _isEUPanel;
    private readonly string _environmentId;
    /// <summary>
    /// Login name for password login and the Basic authentication fallback: the auth id, optionally
    /// with an environment suffix.
    /// </summary>
    private readonly string _fullUserName;
    private readonly string _organizationId;
    private readonly bool _useConnectedApps;
    private readonly bool _useProxy;

    private readonly string? _proxyUri;
    private readonly int? _proxyPort;
    private readonly ICredentials? _proxyCredential;
    private readonly string _defaultHybridBaseUri = "https://anypoint.mulesoft.com/hybrid/api/v1/";
    private readonly string _defaultEuPanelHybridBaseUri = "https://eu1.anypoint.mulesoft.com/hybrid/api/v1/";
    private string _baseUri;
    /// <summary>
    /// Not readonly because the constructor may swap in the EU host and then appends the
    /// organization and environment path.
    /// </summary>
    private string _baseMonitoringUri = "https://anypoint.mulesoft.com/monitoring/query/api/v1/";
    private readonly string _baseEUMonitoringUri = "https://eu1.anypoint.mulesoft.com/monitoring/query/api/v1/";
    /// <summary>
    /// Cached token shared by every request of this instance; null means none is held or it has
    /// expired.
    /// </summary>
    private string? _access_token;
    /// <summary>
    /// Set from an XSRF cookie on the JSON login response; sent on every request, as an empty value
    /// until a login has set it.
    /// </summary>
    private string? _xsrf_token;
    /// <summary>
    /// Starts at DateTime.MinValue so the first GetToken call always requests a token.
    /// </summary>
    private DateTime _access_token_expires = DateTime.MinValue;

    /// <summary>
    /// Connection timeout in seconds.
    /// </summary>
    public int? Timeout { get; set; }

    /// <summary>
    /// Initializes a new instance of <see cref="HybridConnectionManager"/>.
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
    /// <param name="useConnectedAppsAuth">True if OAuth 2.0 Client Credentials flow is used.</param>
    public HybridConnectionManager(IHttpClientFactory httpClientFactory, string authId, string authSecret,
        string organizationId, string environmentId, string? baseUri = null, string? environment = null, bool isEuPanel = false, bool useProxy = false, string? proxyUri = null,
        int? proxyPort = null, ICredentials? proxyCredential = null, bool useConnectedAppsAuth = false)
    {
        _httpClientFactory = httpClientFactory;
        // Null keeps each created client's own timeout; requests and token fetches override it
        // only when a value is set.
        Timeout = null;
        _authId = authId;
        _authSecret = authSecret;
        _organizationId = organizationId;
        _environmentId = environmentId;
        _baseUri = baseUri ?? string.Empty;
        _environment = environment!;
        _isEUPanel = isEuPanel;
        _useConnectedApps = useConnectedAppsAuth;
        _proxyUri = proxyUri;
        _proxyPort = proxyPort;
        _proxyCredential = proxyCredential;
        _useProxy = useProxy;
        // A supplied base URI is used as given; only a null or empty one is replaced by the EU or
        // default hybrid URI.
        if (string.IsNullOrEmpty(_baseUri))
        {
            _baseUri = isEuPanel ? _defaultEuPanelHybridBaseUri : _defaultHybridBaseUri;
        }
        _fullUserName = _authId;
        // The suffix applies only on the non-EU panel with a non-empty environment: auth id "ops"
        // and environment "qa" give "ops@qa".
        if (!string.IsNullOrEmpty(_environment) && !_isEUPanel)
        {
            _fullUserName = _authId + "@" + _environment;
        }
        _baseMonitoringUri = isEuPanel ? _baseEUMonitoringUri : _baseMonitoringUri;
        // With organization "o1" and environment "e1", the non-EU value becomes
        // ".../monitoring/query/api/v1/organizations/o1/environments/e1/", and monitoring paths
        // are appended after that trailing slash.
        _baseMonitoringUri = _baseMonitoringUri + "organizations/" + _organizationId + "/environments/" + _environmentId + "/";
    }

    public ApiResponse GetRequest(string requestUri)
    {
        return SendRequest(_baseUri + requestUri, null, HttpMethod.Get);
    }

    public ApiResponse PostRequest(string requestUri, string data)
    {
        return SendRequest(_baseUri + requestUri, data, HttpMethod.Post);
    }

    public ApiResponse PatchRequest(string requestUri, string data)
    {
        // The method is built from its name and compares equal to HttpMethod.Patch.
        return SendRequest(_baseUri + requestUri, data, new HttpMethod("PATCH"));
    }

    /// <summary>
    /// Monitoring calls ignore the hybrid base URI and use the organization- and environment-scoped
    /// monitoring URI.
    /// </summary>
    public ApiResponse PostMonitoringRequest(string requestUri, string data)
    {
        var requestUriWithQueryParameters = $"{_baseMonitoringUri}{requestUri}";
        return SendRequest(requestUriWithQueryParameters, data, HttpMethod.Post);
    }

    public ApiResponse GetMonitoringRequest(string requestUri)
    {
        var requestUriWithQueryParameters = $"{_baseMonitoringUri}{requestUri}";
        return SendRequest(requestUriWithQueryParameters, null, HttpMethod.Get);
    }

    /// <summary>
    /// Transport and HTTP failures never propagate: the response starts as 200 and is overwritten
    /// by the server status or by a status derived from the caught exception.
    /// </summary>
    private ApiResponse SendRequest(string requestUri, string? data, HttpMethod method)
    {
        var apiResponse = new ApiResponse { StatusCode = HttpStatusCode.OK };

        try
        {
            // The client name depends only on the proxy flag; how each name is configured is
            // decided where the factory is set up.
            var clientName = _useProxy ? "MuleHybridProxy" : "MuleHybrid";
            using var client = _httpClientFactory.CreateClient(clientName);
            if (Timeout.HasValue)
                client.Timeout = TimeSpan.FromSeconds(Timeout.Value);

            // Both branches build the same request and headers and differ only in the
            // Authorization value, so any header change must be made in both.
            if (GetToken(out string token))
            {
                var authorizationHeader = "bearer " + token;
                using var request = new HttpRequestMessage(method, requestUri);
                if (!string.IsNullOrEmpty(data))
                    request.Content = new StringContent(data, Encoding.UTF8, "application/json");

                request.Headers.TryAddWithoutValidation("Authorization", authorizationHeader);
                request.Headers.TryAddWithoutValidation("X-ANYPNT-ENV-ID", _environmentId);
                request.Headers.TryAddWithoutValidation("X-ANYPNT-ORG-ID", _organizationId);
                request.Headers.TryAddWithoutValidation("XSRF-TOKEN", _xsrf_token ?? string.Empty);

                // Send is synchronous, and the body read blocks on the async reader, so the
                // calling thread waits for the whole exchange.
                using var response = client.Send(request);
                apiResponse.StatusCode = response.StatusCode;
                apiResponse.Body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
            else
            {
                // Reached only when GetToken fails for a password login. For "ops@qa" and secret
                // "pw", the header is "Basic " followed by the base64 of the UTF-8 bytes of
                // "ops@qa:pw".
                var encoding = System.Text.Encoding.UTF8;
                var usernamePassword = _fullUserName + ":" + _authSecret;
                var toBase64 = Convert.ToBase64String(encoding.GetBytes(usernamePassword));
                var authorizationHeader = "Basic " + toBase64;
                using var request = new HttpRequestMessage(method, requestUri);
                if (!string.IsNullOrEmpty(data))
                    request.Content = new StringContent(data, Encoding.UTF8, "application/json");

                request.Headers.TryAddWithoutValidation("Authorization", authorizationHeader);
                request.Headers.TryAddWithoutValidation("X-ANYPNT-ENV-ID", _environmentId);
                request.Headers.TryAddWithoutValidation("X-ANYPNT-ORG-ID", _organizationId);
                request.Headers.TryAddWithoutValidation("XSRF-TOKEN", _xsrf_token ?? string.Empty);

                using var response = client.Send(request);
                apiResponse.StatusCode = response.StatusCode;
                apiResponse.Body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
        }
        catch (HttpRequestException ex)
        {
            apiResponse.Exception = ex;
            // Connection failures carry no status and are reported as 500; server answers wrapped
            // in the exception keep their own status.
            apiResponse.StatusCode = ex.StatusCode ?? HttpStatusCode.InternalServerError;
        }
        catch (TaskCanceledException ex) when (ex.InnerException is TimeoutException)
        {
            // An HttpClient timeout surfaces as a TaskCanceledException with an inner
            // TimeoutException and maps to 408; other cancellations become 500 below.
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
    /// Returns the cached token until its expiry passes, then posts the JSON body from
    /// GetAuthDetails and stores the new token and expiry for later calls.
    /// </summary>
    internal bool  GetToken(out string access_token)
    {
        if (DateTime.Now >= _access_token_expires)
        {
            _access_token = null;
        }
        if (_access_token != null)
        {
            access_token = _access_token;
            return true;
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
            // For a header "XSRF-TOKEN=abc; Path=/", the first part matches and kv[1] yields
            // "abc"; the break leaves only the inner loop, so a later XSRF cookie header
            // overwrites it.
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
        // On failure the result equals the connected-apps flag: password login returns false and
        // SendRequest uses Basic authentication, while client credentials return true and do not
        // fall back.
        return _useConnectedApps;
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
        if (!_useConnectedApps)
            return DateTime.Now.AddHours(23);
        // For connected apps the lifetime is expires_in minus five minutes: expires_in 3600 gives
        // 3300 seconds from now, and a missing value falls to 3000 seconds through the lifted
        // subtraction.
        offSetSeconds = accessTokenResponse.ExpiresIn - 300 ?? 3000;
        return DateTime.Now.AddSeconds(offSetSeconds);
    }

    /// <summary>
    /// Connected apps post client credentials as JSON to the OAuth token endpoint; otherwise the
    /// username and password go to the accounts login endpoint, on the EU or default host according
    /// to the panel flag.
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

        data = JsonConvert.SerializeObject(new { username = _fullUserName, password = _authSecret! });
        requestUri = _isEUPanel
            ? "https://eu1.anypoint.mulesoft.com/accounts/login"
            : "https://anypoint.mulesoft.com/accounts/login";
    }
}
