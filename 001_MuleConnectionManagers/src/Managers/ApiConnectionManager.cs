using MuleConnectionManagers.Models;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace MuleConnectionManagers.Managers;

/// <summary>
/// Manages HTTP connections to Mule API applications.
/// </summary>
public class ApiConnectionManager
{
    /// <summary>
    /// Always ends with "/mmc-support/", so request paths are appended without a leading slash.
    /// </summary>
    private readonly string _baseUri;
    private readonly IHttpClientFactory _httpClientFactory;

    /// <summary>
    /// Connection timeout in seconds.
    /// </summary>
    public int? Timeout { get; set; }

    /// <summary>
    /// Initializes a new instance of <see cref="ApiConnectionManager"/>.
    /// </summary>
    /// <param name="httpClientFactory">The HTTP client factory. Required for proper HttpClient lifecycle management.</param>
    /// <param name="address">The Mule app address.</param>
    /// <param name="port">The Mule app port.</param>
    public ApiConnectionManager(IHttpClientFactory httpClientFactory, string address, string port)
    {
        _httpClientFactory = httpClientFactory;
        _baseUri = $"http://{address}:{port}/mmc-support/";
    }

    public ApiResponse GetRequest(string requestUri)
    {
        return SendRequest(_baseUri + requestUri, null, HttpMethod.Get);
    }

    public ApiResponse PostRequest(string requestUri, string data)
    {
        return SendRequest(_baseUri + requestUri, data, HttpMethod.Post);
    }

    public ApiResponse PutRequest(string requestUri, string data)
    {
        return SendRequest(_baseUri + requestUri, data, HttpMethod.Put);
    }

    /// <summary>
    /// Starts as OK and is overwritten by the real status or by the status derived from a caught
    /// exception; never throws to the caller.
    /// </summary>
    private ApiResponse SendRequest(string requestUri, string? data, HttpMethod method)
    {
        var apiResponse = new ApiResponse { StatusCode = HttpStatusCode.OK };

        try
        {
            using var client = _httpClientFactory.CreateClient("MuleApi");
            // The factory hands out a new client each time, so setting Timeout here does not leak
            // into other callers.
            if (Timeout.HasValue)
                client.Timeout = TimeSpan.FromSeconds(Timeout.Value);

            using var request = new HttpRequestMessage(method, requestUri);

            // Null or empty data sends no body at all rather than an empty JSON body.
            if (!string.IsNullOrEmpty(data))
                request.Content = new StringContent(data, Encoding.UTF8, "application/json");

            // Synchronous send; blocks the calling thread until the reply or the timeout.
            using var response = client.Send(request);
            apiResponse.StatusCode = response.StatusCode;
            apiResponse.Body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        }
        catch (HttpRequestException ex)
        {
            apiResponse.Exception = ex;
            // Connection failures carry no status; they are reported as 500 like other exceptions.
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
}
