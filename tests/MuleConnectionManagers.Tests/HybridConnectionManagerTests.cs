/*
 * Checks HybridConnectionManager's two URL families through the MuleHybrid client. Server calls go
 * under the hybrid API with a password login that carries the environment suffix. Monitoring
 * queries go under an organization- and environment-scoped path, using either a connected-app
 * login or the EU host. One login serves every call a manager makes.
 */
using MuleConnectionManagers.Managers;
using System.Net;
using System.Net.Http;
using Xunit;
using static MuleConnectionManagers.Tests.StubPlatform;

namespace MuleConnectionManagers.Tests;

public class HybridConnectionManagerTests
{
    /// <summary>
    /// The expected monitoring base ends in a slash, so a query path appends to it directly.
    /// </summary>
    private const string Monitoring = $"https://anypoint.mulesoft.com/monitoring/query/api/v1/organizations/{Org}/environments/{Env}/";

    [Fact]
    public void HybridCallsWithPasswordLogin()
    {
        var platform = new StubPlatform();
        var manager = new HybridConnectionManager(platform.Factory, "ops", "s3cret", Org, Env, environment: "Production");

        Assert.Equal(HttpStatusCode.Created, manager.PostRequest("servers/7", "{\"name\":\"mule-01\"}").StatusCode);
        // The PATCH replaces the name the POST stored, so the later GET is expected to return
        // 'mule-02'.
        Assert.Equal(HttpStatusCode.OK, manager.PatchRequest("servers/7", "{\"name\":\"mule-02\"}").StatusCode);
        var response = manager.GetRequest("servers/7");

        Assert.Equal("{\"name\":\"mule-02\"}", response.Body);
        var login = Assert.Single(platform.CallsTo("MuleAuth"));
        Assert.Contains("\"username\":\"ops@Production\"", login.Body);
        var calls = platform.CallsTo("MuleHybrid");
        // calls[1] is the PATCH and must arrive with HttpMethod.Patch.
        Assert.Equal(HttpMethod.Patch, calls[1].Request.Method);
        Assert.Equal("https://anypoint.mulesoft.com/hybrid/api/v1/servers/7", calls[2].Request.RequestUri!.ToString());
        Assert.StartsWith("bearer ", Header(calls[2], "Authorization"));
        // The same Authorization value on the first and third calls shows the login token is
        // reused.
        Assert.Equal(Header(calls[0], "Authorization"), Header(calls[2], "Authorization"));
        // A successful password login yields a non-empty XSRF-TOKEN, unlike the Basic fallback.
        Assert.NotEqual("", Header(calls[2], "XSRF-TOKEN"));
        Assert.Equal(Org, Header(calls[2], "X-ANYPNT-ORG-ID"));
    }

    [Fact]
    public void MonitoringQueriesWithConnectedApp()
    {
        var platform = new StubPlatform();
        var manager = new HybridConnectionManager(platform.Factory, "app-id", "app-secret", Org, Env, useConnectedAppsAuth: true);

        Assert.Equal(HttpStatusCode.Created, manager.PostMonitoringRequest("query", "{\"query\":\"SELECT cpu FROM jvm\"}").StatusCode);
        var response = manager.GetMonitoringRequest("query?format=json");

        Assert.Equal("{\"query\":\"SELECT cpu FROM jvm\"}", response.Body);
        Assert.Single(platform.CallsTo("MuleAuth"));
        var calls = platform.CallsTo("MuleHybrid");
        // calls[1] is the GET. Its query string follows the monitoring base unchanged.
        Assert.Equal(Monitoring + "query?format=json", calls[1].Request.RequestUri!.ToString());
        Assert.StartsWith("bearer ", Header(calls[1], "Authorization"));
    }

    [Fact]
    public void EuPanelMonitoringUsesTheEuHost()
    {
        var platform = new StubPlatform();
        var manager = new HybridConnectionManager(platform.Factory, "ops", "s3cret", Org, Env, isEuPanel: true);

        manager.GetMonitoringRequest("query");

        // The EU URL is the default monitoring URL with eu1 placed before the host.
        Assert.Equal(Monitoring.Replace("//anypoint", "//eu1.anypoint") + "query",
            Assert.Single(platform.CallsTo("MuleHybrid")).Request.RequestUri!.ToString());
    }
}
