using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Collections.Generic;

namespace MuleConnectionManagers.Http
{
    /// <summary>
    /// Factory for creating HttpClient instances with proxy and timeout configuration.
    /// </summary>
    internal static class HttpClientFactory
    {
        /// <summary>
        /// Creates an HttpClient with the specified configuration.
        /// </summary>
        public static HttpClient CreateClient(
            int? timeoutSeconds = null,
            bool useProxy = false,
            string proxyUri = null,
            int? proxyPort = null,
            ICredentials proxyCredential = null)
        {
            var handler = new HttpClientHandler();

            // Configure proxy if enabled
            if (useProxy && !string.IsNullOrEmpty(proxyUri))
            {
                // The port is appended as text, so a proxyUri that already has a port or a
                // trailing slash produces a malformed address that WebProxy rejects.
                var proxyAddress = proxyPort.HasValue
                    ? $"{proxyUri}:{proxyPort.Value}"
                    : proxyUri;

                handler.Proxy = new WebProxy(proxyAddress)
                {
                    Credentials = proxyCredential
                };
                handler.UseProxy = true;
            }

            // The client owns the handler and disposes it along with itself.
            var httpClient = new HttpClient(handler);

            // Configure timeout
            if (timeoutSeconds.HasValue)
            {
                // Zero or a negative value makes the setter throw, since only positive spans or
                // infinite are allowed.
                httpClient.Timeout = TimeSpan.FromSeconds(timeoutSeconds.Value);
            }
            else
            {
                // Default timeout: 100 seconds
                httpClient.Timeout = TimeSpan.FromSeconds(100);
            }

            return httpClient;
        }

        /// <summary>
        /// Creates an HTTP request message with the specified content and authorization header.
        /// </summary>
        public static HttpRequestMessage CreateRequest(
            HttpMethod method,
            string requestUri,
            string content = null,
            string authorizationHeader = null,
            Dictionary<string, string> customHeaders = null)
        {
            var request = new HttpRequestMessage(method, requestUri);

            // Set content if provided
            if (!string.IsNullOrEmpty(content))
            {
                // Whatever the caller passes, the body is labeled as UTF-8 JSON.
                request.Content = new StringContent(content, Encoding.UTF8, "application/json");
            }

            // Set authorization header
            if (!string.IsNullOrEmpty(authorizationHeader))
            {
                request.Headers.TryAddWithoutValidation("Authorization", authorizationHeader);
            }

            // Add custom headers
            if (customHeaders != null)
            {
                foreach (var header in customHeaders)
                {
                    // A header with a null or empty value is dropped entirely instead of being
                    // sent blank.
                    if (!string.IsNullOrEmpty(header.Value))
                    {
                        // TryAddWithoutValidation skips format checks; a key that already exists
                        // adds a value rather than replacing it, so a key that duplicates
                        // Authorization yields two values. A content header name such as
                        // Content-Type is not placed on the request headers.
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
            }

            return request;
        }
    }
}
