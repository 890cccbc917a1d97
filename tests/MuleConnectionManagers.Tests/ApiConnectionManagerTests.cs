/*
 * Tests ApiConnectionManager against three backends and checks the StatusCode, Body and Exception
 * of each ApiResponse. The StubPlatform clients serve the PUT, POST and GET calls. A plain factory
 * aimed at a loopback port with no listener produces a connection failure. A TcpListener that
 * accepts a connection but never answers produces a timeout.
 */
using Microsoft.Extensions.DependencyInjection;
using MuleConnectionManagers.Managers;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace MuleConnectionManagers.Tests;

public class ApiConnectionManagerTests
{
    [Fact]
    public void PutPostAndGetGoUnderMmcSupport()
    {
        var platform = new StubPlatform();
        var manager = new ApiConnectionManager(platform.Factory, "mule-host", "8081") { Timeout = 5 };

        // The first recorded MuleApi call is this PUT. The GET below is expected to read back the
        // body it stores.
        Assert.Equal(HttpStatusCode.OK, manager.PutRequest("config", "{\"logLevel\":\"DEBUG\"}").StatusCode);
        Assert.Equal(HttpStatusCode.Created, manager.PostRequest("flows/orders", "{\"state\":\"stopped\"}").StatusCode);
        var response = manager.GetRequest("config");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("{\"logLevel\":\"DEBUG\"}", response.Body);
        var calls = platform.CallsTo("MuleApi");
        Assert.Equal(3, calls.Length);
        // calls[1] is the POST, the second of the three calls. Its path follows the mmc-support
        // segment directly.
        Assert.Equal("http://mule-host:8081/mmc-support/flows/orders", calls[1].Request.RequestUri!.ToString());
    }

    [Fact]
    public void ConnectionFailureKeepsTheException()
    {
        // ClosedPort frees its port before returning, so the connection is refused. The manager is
        // expected to keep the HttpRequestException, report 500 and leave Body null.
        var response = new ApiConnectionManager(PlainFactory(), "localhost", StubPlatform.ClosedPort().ToString()).GetRequest("config");

        Assert.IsType<HttpRequestException>(response.Exception);
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Null(response.Body);
    }

    [Fact]
    public async Task TimeoutGives408()
    {
        // Port 0 lets the OS choose a free loopback port. Nothing ever writes to the accepted
        // socket, so only Timeout = 1 can end the request.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            // The accept is started before the request. It is awaited and disposed only after the
            // asserts.
            var accepted = listener.AcceptTcpClientAsync();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var manager = new ApiConnectionManager(PlainFactory(), "localhost", port.ToString()) { Timeout = 1 };

            // GetRequest is synchronous. Running it on the thread pool lets the test await it
            // while the accept task is still pending.
            var response = await Task.Run(() => manager.GetRequest("config"));

            Assert.Equal(HttpStatusCode.RequestTimeout, response.StatusCode);
            // IsAssignableFrom accepts TaskCanceledException or any type derived from it.
            Assert.IsAssignableFrom<TaskCanceledException>(response.Exception);
            (await accepted).Dispose();
        }
        finally
        {
            // Stopping the listener in finally frees the port even when an assert fails.
            listener.Stop();
        }
    }

    /// <summary>
    /// This factory has no stub handlers, so its clients open real sockets to localhost.
    /// </summary>
    private static IHttpClientFactory PlainFactory() =>
        new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
}
