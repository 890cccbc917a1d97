/*
 * Carries a request's status code, response body and any caught exception.
 */
using System;
using System.Net;

namespace MuleConnectionManagers.Models;

public class ApiResponse
{
    public HttpStatusCode StatusCode { get; set; }
    public string? Body { get; set; }
    public Exception? Exception { get; set; }
}
