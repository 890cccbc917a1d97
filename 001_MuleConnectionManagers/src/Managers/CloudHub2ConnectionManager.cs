/*
 * Sends JSON requests to the deployments API of a cloud application manager for one organization
 * and environment, authenticating with an OAuth client-credentials token cached on the instance.
 * The public Get, Post, Put and Patch methods all pass through SendRequest. SendRequest first
 * calls GetToken to reuse the cached token or fetch a new one, then adds the bearer and
 * organization/environment headers and sends synchronously. The token and its expiry are shared
 * across calls, so one instance reuses a token until shortly before it expires. Failures come back
 * as an ApiResponse status code rather than as thrown exceptions.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using MuleConnectionManagers.Models;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System;
using System.Text;

namespace MuleConnectionManagers.Managers
{
    /// <summary>
    /// Holds token state between calls, so keeping one instance lets requests reuse the same bearer
    /// token.
    /// </summary>
    public class CloudHub2ConnectionManager
    {
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Timeout in seconds, applied to both the API client and the token client; null leaves the
        /// timeout that the factory configured.
        /// </summary>
        public int? Timeout { get; set; }

        private readonly string _authId;
        private readonly string _authSecret;
        private readonly string _environment;
        private readonly bool _isEUPanel; //true for EU panel, false for Global panel  
        private readonly string _environmentId;
        private readonly string _organizationId;
        private readonly bool _useProxy;

        /// <summary>
        /// Request prefix: each request URI is this value with the caller's suffix appended.
        /// </summary>
        private string _baseUri;
        private readonly string _proxyUri;
        private readonly int? _proxyPort;
        private readonly ICredentials _proxyCredential;
        /// <summary>
        /// Cached bearer token; null means a new token must be requested before the next call.
        /// </summary>
        private string _access_token;
        private string _xsrf_token;

        /// <summary>
        /// Format pattern in which {0} takes the organization ID and {1} the environment ID.
        /// </summary>
        private readonly string _defaultCloudHub2BaseUri = "https://anypoint.mulesoft.com/amc/application-manager/api/v2/organizations/{0}/environments/{1}/deployments";
        private readonly string _defaultEuPanelCloudHub2BaseUri = "https://eu1.anypoint.mulesoft.com/amc/application-manager/api/v2/organizations/{0}/environments/{1}/deployments";
        
        /// <summary>
        /// MinValue makes the first GetToken call treat the cache as expired.
        /// </summary>
        private DateTime _access_token_expires = DateTime.MinValue;

        public CloudHub2ConnectionManager(IHttpClientFactory httpClientFactory, string authId, string authSecret, 
                                    string organizationId, string environmentId, string baseUri = null,
                                    string environment = null,
                                    bool isEuPanel = false, //true for EU panel, false for Global panel
                                    bool useProxy = false, string proxyUri = null, int? proxyPort = null, ICredentials proxyCredential = null)
        {
            _httpClientFactory = httpClientFactory;
            Timeout = null;
            _authId = authId;
            _authSecret = authSecret;
            _organizationId = organizationId;
            _environmentId = environmentId;

            _baseUri = baseUri ?? string.Empty;
            _environment = environment;
            _isEUPanel = isEuPanel;
            _proxyUri = proxyUri;
            _proxyPort = proxyPort;
            _proxyCredential = proxyCredential;
            _useProxy = useProxy;
            // A caller-supplied base URI is used as given, so the IDs are never formatted into it;
            // only the default patterns get them.
            if (string.IsNullOrEmpty(_baseUri))
            {
                _baseUri = string.Format(isEuPanel? _defaultEuPanelCloudHub2BaseUri : _defaultCloudHub2BaseUri, _organizationId, _environmentId);
            }
        }

        /// <summary>
        /// Targets the base URI itself, with no suffix.
        /// </summary>
        public ApiResponse GetRequest()
        {
            return SendRequest(_baseUri, null, HttpMethod.Get);
        }

        public ApiResponse GetRequest(string requestUri)
        {
            // The suffix is appended with no separator, so the caller supplies any leading slash
            // or query mark; for example "/abc" yields ".../deployments/abc".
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

        private ApiResponse SendRequest(string requestUri, string data, HttpMethod method)
        {

            // Starts as OK and is overwritten by the response or by a catch branch.
            var apiResponse = new ApiResponse { StatusCode = System.Net.HttpStatusCode.OK };

            try
            {
                // The proxy flag only chooses which named client the factory builds; connection
                // settings come from that client's registration.
                var clientName = _useProxy ? "MuleCloudHub2Proxy" : "MuleCloudHub2";
                using (var httpClient = _httpClientFactory.CreateClient(clientName))
                {
                    if (Timeout != null)
                        httpClient.Timeout = TimeSpan.FromSeconds(Timeout.Value);

                    // Get or refresh token
                    string token;
                    // If no token can be obtained, the call returns 401 with a fixed message and
                    // no API request is sent; the underlying cause is only written to Trace by
                    // GetToken.
                    if (!GetToken(out token))
                    {
                        apiResponse.StatusCode = HttpStatusCode.Unauthorized;
                        apiResponse.Body = "CloudHub 2.0: Failed to acquire access token. Check client_id and client_secret.";
                        return apiResponse;
                    }


                    using (var request = new HttpRequestMessage(method, requestUri))
                    {
                        // Null or empty data sends no body, which is how the GET overloads build
                        // their requests.
                        if (!string.IsNullOrEmpty(data))
                        {
                            request.Content = new StringContent(data, Encoding.UTF8, "application/json");
                        }

                        
                        request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token);
                        request.Headers.TryAddWithoutValidation("X-ANYPNT-ENV-ID", _environmentId);
                        request.Headers.TryAddWithoutValidation("X-ANYPNT-ORG-ID", _organizationId);

                        // Send and GetResult block the calling thread for the whole round trip;
                        // any status, error codes included, is returned with its body instead of
                        // being thrown.
                        using (var response = httpClient.Send(request))
                        {
                            apiResponse.StatusCode = response.StatusCode;
                            apiResponse.Body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        }
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                apiResponse.Exception = ex;
                // StatusCode is null for transport failures such as DNS or connection errors; they
                // are reported as 500 like other exceptions.
                apiResponse.StatusCode = ex.StatusCode ?? HttpStatusCode.InternalServerError;
            }
            catch (TaskCanceledException ex) when (ex.InnerException is TimeoutException)
            {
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

        internal bool GetToken(out string access_token)
        {
            //Check if the access token has expired
            if (DateTime.Now >= _access_token_expires)
            {
                _access_token = null; //set the access token to null before sending the request
            }
            if (_access_token != null)
            {
                access_token = _access_token;
                return true;
            }
            string requestUri;
            HttpContent content;
            // Form data is built only on a cache miss, so calls that reuse a cached token skip
            // this step.
            GetAuthDetails(out requestUri, out content);

            try
            {
                using (var httpClient = _httpClientFactory.CreateClient("MuleAuth"))
                {
                    if (Timeout != null)
                        httpClient.Timeout = TimeSpan.FromSeconds(Timeout.Value);

                    using (var request = new HttpRequestMessage(HttpMethod.Post, requestUri))
                    {
                        request.Content = content;

                        using (var response = httpClient.Send(request))
                        {
                            // The body is read before the status check so that it can be traced
                            // when the request fails.
                            var responseBody = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

                            if (!response.IsSuccessStatusCode)
                            {
                                Trace.WriteLine($"CloudHub 2.0 token request failed. Status: {response.StatusCode}, Body: {responseBody}");
                                access_token = null;
                                return false;
                            }

                            var accessTokenResponse = JsonConvert.DeserializeObject<AccessTokenResponse>(responseBody);

                            // A successful response with a missing or blank token counts as a
                            // failure and leaves the cache empty.
                            if (accessTokenResponse != null && !string.IsNullOrWhiteSpace(accessTokenResponse.AccessToken))
                            {
                                _access_token = accessTokenResponse.AccessToken;
                                access_token = _access_token;
                                // Setting the expiry together with the token keeps the cache check
                                // at the top of this method consistent.
                                _access_token_expires = SetTokenExpirationTime(accessTokenResponse);
                                return true;
                            }

                            Trace.WriteLine("CloudHub 2.0 token response did not contain access_token. Body: " + responseBody);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Network, timeout and JSON errors all end here; they are traced and reported as
                // false, so SendRequest turns them into 401.
                Trace.WriteLine("CloudHub 2.0 token request exception: " + ex.Message);
            }



            access_token = null;
            return false;
        }

        /// <summary>
        /// Example: an ExpiresIn of 3600 gives a deadline 3300 seconds from now, while a null
        /// ExpiresIn makes the subtraction null and 3000 is used.
        /// </summary>
        private DateTime SetTokenExpirationTime(AccessTokenResponse accessTokenResponse)
        {
            //Expire five minutes early; if the expiry is missing, use 3000 seconds.
            double expiraresIn = (accessTokenResponse.ExpiresIn - 300) ?? 3000; //in second, 300 = five minutes

            return DateTime.Now.AddSeconds(expiraresIn);
        }

        //Get the authentication details for the request to token.
        private void GetAuthDetails(out string requestUri, out HttpContent content)
        {
            // The token endpoint's region follows the same EU flag as the default base URI, so
            // token and API requests go to the same region unless a custom base URI is given.
            requestUri = _isEUPanel ? "https://eu1.anypoint.mulesoft.com/accounts/api/v2/oauth2/token" : "https://anypoint.mulesoft.com/accounts/api/v2/oauth2/token";
            // Credentials are sent as a form-encoded client_credentials body rather than in an
            // Authorization header.
            content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "client_credentials" },
                { "client_id", _authId },
                { "client_secret", _authSecret }
            });
        }

    }
}
