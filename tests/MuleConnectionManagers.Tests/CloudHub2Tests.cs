/*
 * Runs three CloudHub 2.0 scenarios twice, once against CloudHub2ConnectionManager and once
 * against CloudHubConnectionManager with isCloudHub2. Each theory's bool picks the class through
 * Manager, which returns the chosen instance's PostRequest and GetRequest as delegates. A good
 * secret is expected to give one form-encoded client-credentials token request on MuleAuth, then
 * bearer calls on MuleCloudHub2. A refused secret gives 401 with no deployment call. An
 * unreachable deployment host gives 500 with the exception kept.
 */
using Microsoft.Extensions.DependencyInjection;
using MuleConnectionManagers.Managers;
using MuleConnectionManagers.Models;
using System;
using System.Net;
using System.Net.Http;
using Xunit;
using static MuleConnectionManagers.Tests.StubPlatform;

namespace MuleConnectionManagers.Tests;

/// <summary>
/// CloudHub 2.0 through both classes that serve it: <see cref="CloudHub2ConnectionManager"/> and
/// <see cref="CloudHubConnectionManager"/> with isCloudHub2.
/// </summary>
public class CloudHub2Tests
{
    /// <summary>
    /// This is the expected default deployments URL, built from StubPlatform's Org and Env. A
    /// request's path is appended to it as given.
    /// </summary>
    private const string Deployments = $"https://anypoint.mulesoft.com/amc/application-manager/api/v2/organizations/{Org}/environments/{Env}/deployments";

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void DeploymentsUseAFormTokenAndBearerCalls(bool byFlag)
    {
        var platform = new StubPlatform();
        // 'app-secret' matches the connected app that StubPlatform registers for 'app-id'.
        var (post, get) = Manager(platform.Factory, "app-secret", byFlag);

        Assert.Equal(HttpStatusCode.Created, post("/d-1", "{\"name\":\"orders\"}").StatusCode);
        var response = get("/d-1");

        Assert.Equal("{\"name\":\"orders\"}", response.Body);
        // A single token request for both the POST and the GET shows the token is reused rather
        // than fetched again.
        var token = Assert.Single(platform.CallsTo("MuleAuth"));
        Assert.Equal("application/x-www-form-urlencoded", token.Request.Content!.Headers.ContentType!.MediaType);
        Assert.Equal("grant_type=client_credentials&client_id=app-id&client_secret=app-secret", token.Body);
        var calls = platform.CallsTo("MuleCloudHub2");
        // calls[1] is the GET. Its '/d-1' path is joined straight onto the deployments base.
        Assert.Equal(Deployments + "/d-1", calls[1].Request.RequestUri!.ToString());
        // CloudHub 2.0 calls use a capitalised 'Bearer' scheme.
        Assert.StartsWith("Bearer ", Header(calls[1], "Authorization"));
        Assert.Equal(Org, Header(calls[1], "X-ANYPNT-ORG-ID"));
        Assert.Equal(Env, Header(calls[1], "X-ANYPNT-ENV-ID"));
        // Header returns an empty string when a header is missing, so this checks that no
        // XSRF-TOKEN value is sent.
        Assert.Equal("", Header(calls[1], "XSRF-TOKEN"));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void RefusedTokenGives401WithoutADeploymentCall(bool byFlag)
    {
        var platform = new StubPlatform();
        // 'wrong' does not match the registered secret, so the token request is refused.
        var (_, get) = Manager(platform.Factory, "wrong", byFlag);

        var response = get("");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        Assert.Equal("CloudHub 2.0: Failed to acquire access token. Check client_id and client_secret.", response.Body);
        Assert.Single(platform.CallsTo("MuleAuth"));
        // After a failed token request, no call is expected to reach the MuleCloudHub2 client.
        Assert.Empty(platform.CallsTo("MuleCloudHub2"));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void UnreachableDeploymentHostIsNotReportedAsSuccess(bool byFlag)
    {
        var platform = new StubPlatform();
        var services = new ServiceCollection();
        // Only MuleAuth gets a stub handler. Any other client name gets a default handler, so the
        // deployment call goes out over a real socket.
        services.AddHttpClient("MuleAuth").ConfigurePrimaryHttpMessageHandler(() => platform.Stub.CreateHandler("MuleAuth"));
        var factory = services.BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
        // The baseUri replaces the default deployments URL and points at a loopback port with no
        // listener.
        var (_, get) = Manager(factory, "app-secret", byFlag, $"http://localhost:{ClosedPort()}/deployments");

        var response = get("");

        Assert.IsType<HttpRequestException>(response.Exception);
        // A successful token followed by a refused connection must come back as 500 with the
        // HttpRequestException, not as a success.
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
    }

    private static (Func<string, string, ApiResponse> Post, Func<string, ApiResponse> Get) Manager(
        IHttpClientFactory factory, string secret, bool byFlag, string? baseUri = null)
    {
        // Both branches return delegates with the same signatures, so each test body runs
        // unchanged against either class.
        if (byFlag)
        {
            var manager = new CloudHubConnectionManager(factory, "app-id", secret, Org, Env, baseUri, isCloudHub2: true);
            return (manager.PostRequest, manager.GetRequest);
        }
        // The ! only silences the nullable warning. A null baseUri is still passed through as
        // null.
        var cloudHub2 = new CloudHub2ConnectionManager(factory, "app-id", secret, Org, Env, baseUri!);
        return (cloudHub2.PostRequest, cloudHub2.GetRequest);
    }
}
