/*
 * Checks how CloudHubConnectionManager logs in through MuleAuth and what its MuleCloudHub calls
 * carry. The login is either a JSON username-and-password login or a connected-app token request.
 * The tests cover reuse of one token across calls, refetching when the token lifetime is 300
 * seconds, and Basic fallback after a refused login. They also cover EU hosts and a custom base
 * URI. A last test checks that useProxy moves every manager type onto its proxy-named client. Each
 * test reads the recorded AnypointCall entries back through StubPlatform.CallsTo and Header.
 */
using MuleConnectionManagers.Managers;
using System.Net;
using Xunit;
using static MuleConnectionManagers.Tests.StubPlatform;

namespace MuleConnectionManagers.Tests;

public class CloudHubConnectionManagerTests
{
    [Fact]
    public void PasswordLoginTokenIsCachedForBearerCallsWithXsrfAndIds()
    {
        var platform = new StubPlatform();
        // 'ops' with 's3cret' is the user StubPlatform registers. The environment 'Sandbox' is
        // expected to reach the login as the username suffix 'ops@Sandbox'.
        var manager = new CloudHubConnectionManager(platform.Factory, "ops", "s3cret", Org, Env, environment: "Sandbox");

        var response = manager.PostRequest("applications", "{\"domain\":\"orders\"}");
        manager.GetRequest("applications");

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        // One login for a POST and a GET shows the token is kept between requests.
        var login = Assert.Single(platform.CallsTo("MuleAuth"));
        Assert.Equal("https://anypoint.mulesoft.com/accounts/login", login.Request.RequestUri!.ToString());
        Assert.Contains("\"username\":\"ops@Sandbox\"", login.Body);
        // Index 1 is the GET that follows the POST.
        var call = platform.CallsTo("MuleCloudHub")[1];
        Assert.Equal(HttpStatusCode.OK, call.Response.StatusCode);
        Assert.Equal("https://anypoint.mulesoft.com/cloudhub/api/v2/applications", call.Request.RequestUri!.ToString());
        // Password and connected-app calls use lower-case 'bearer', unlike CloudHub 2.0's
        // 'Bearer'.
        Assert.StartsWith("bearer ", Header(call, "Authorization"));
        // Set-Cookie may hold several values, so they are joined first. The XSRF-TOKEN header sent
        // on the call must equal the cookie value the login set.
        var cookie = string.Join(",", login.Response.Headers.GetValues("Set-Cookie"));
        Assert.StartsWith($"XSRF-TOKEN={Header(call, "XSRF-TOKEN")};", cookie);
        Assert.Equal(Org, Header(call, "X-ANYPNT-ORG-ID"));
        Assert.Equal(Env, Header(call, "X-ANYPNT-ENV-ID"));
    }

    [Fact]
    public void RefusedLoginFallsBackToBasicWithoutXsrf()
    {
        var platform = new StubPlatform();
        var manager = new CloudHubConnectionManager(platform.Factory, "ops", "wrong", Org, Env);

        // With the login refused, the manager still makes exactly one call, using Basic
        // credentials. The 401 comes back from that call.
        var response = manager.GetRequest("applications");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        var call = Assert.Single(platform.CallsTo("MuleCloudHub"));
        Assert.StartsWith("Basic ", Header(call, "Authorization"));
        // Without a login cookie there is no XSRF value, so the header is absent or empty.
        Assert.Equal("", Header(call, "XSRF-TOKEN"));
    }

    [Fact]
    public void ConnectedAppTokenIsJsonAndCachedForBearerCalls()
    {
        var platform = new StubPlatform();
        // useConnectedApps switches the login to the client-credentials token endpoint and sends a
        // JSON body.
        var manager = new CloudHubConnectionManager(platform.Factory, "app-id", "app-secret", Org, Env, useConnectedApps: true);

        manager.PUTRequest("applications/orders", "{\"workers\":2}");
        var response = manager.GetRequest("applications/orders");

        // The GET is expected to read back the body the PUTRequest stored.
        Assert.Equal("{\"workers\":2}", response.Body);
        var token = Assert.Single(platform.CallsTo("MuleAuth"));
        Assert.Equal("https://anypoint.mulesoft.com/accounts/api/v2/oauth2/token", token.Request.RequestUri!.ToString());
        Assert.Equal("{\"client_id\":\"app-id\",\"client_secret\":\"app-secret\",\"grant_type\":\"client_credentials\"}", token.Body);
        var calls = platform.CallsTo("MuleCloudHub");
        Assert.Equal(2, calls.Length);
        Assert.All(calls, c => Assert.StartsWith("bearer ", Header(c, "Authorization")));
        // Equal Authorization values on both calls show that one cached token served both.
        Assert.Equal(Header(calls[0], "Authorization"), Header(calls[1], "Authorization"));
    }

    [Fact]
    public void TokenIsFetchedAgainOnceItsLifetimeLessFiveMinutesHasPassed()
    {
        var platform = new StubPlatform();
        // Per the test name, a 300-second lifetime less the five-minute margin leaves 300 − 300 =
        // 0. A stored token is therefore stale at once.
        platform.Stub.TokenLifetimeSeconds = 300;
        var manager = new CloudHubConnectionManager(platform.Factory, "app-id", "app-secret", Org, Env, useConnectedApps: true);

        manager.GetRequest("applications");
        manager.GetRequest("applications");

        // Two GETs give two token requests.
        Assert.Equal(2, platform.CallsTo("MuleAuth").Length);
    }

    [Fact]
    public void EuPanelPicksEuHostsAndDropsTheEnvironmentSuffix()
    {
        var platform = new StubPlatform();

        // With isEuPanel, the login moves to the eu1 host. The username check below shows the
        // 'Sandbox' suffix is dropped.
        new CloudHubConnectionManager(platform.Factory, "ops", "s3cret", Org, Env, environment: "Sandbox", isEuPanel: true).GetRequest("applications");
        // GetRequest() with no path targets the bare deployments URL.
        new CloudHubConnectionManager(platform.Factory, "app-id", "app-secret", Org, Env, isEuPanel: true, isCloudHub2: true).GetRequest();

        var auth = platform.CallsTo("MuleAuth");
        // auth[0] is the first manager's password login and auth[1] is the second manager's token
        // request, in call order.
        Assert.Equal("https://eu1.anypoint.mulesoft.com/accounts/login", auth[0].Request.RequestUri!.ToString());
        Assert.Contains("\"username\":\"ops\"", auth[0].Body);
        Assert.Equal("https://eu1.anypoint.mulesoft.com/accounts/api/v2/oauth2/token", auth[1].Request.RequestUri!.ToString());
        Assert.Equal("https://eu1.anypoint.mulesoft.com/cloudhub/api/v2/applications",
            Assert.Single(platform.CallsTo("MuleCloudHub")).Request.RequestUri!.ToString());
        Assert.Equal($"https://eu1.anypoint.mulesoft.com/amc/application-manager/api/v2/organizations/{Org}/environments/{Env}/deployments",
            Assert.Single(platform.CallsTo("MuleCloudHub2")).Request.RequestUri!.ToString());
    }

    [Fact]
    public void CustomBaseUriWinsForCallsButNotForLogin()
    {
        var platform = new StubPlatform();
        // The stub is expected to return 404 for this base URI. The call's URL can still be
        // checked.
        var manager = new CloudHubConnectionManager(platform.Factory, "ops", "s3cret", Org, Env, baseUri: "https://platform.example.test/ch/");

        Assert.Equal(HttpStatusCode.NotFound, manager.GetRequest("applications").StatusCode);

        // The login stays on the default host even though calls use the custom base.
        Assert.Equal("https://anypoint.mulesoft.com/accounts/login", Assert.Single(platform.CallsTo("MuleAuth")).Request.RequestUri!.ToString());
        // Because the base URI ends in a slash, 'applications' lands after 'ch'.
        Assert.Equal("https://platform.example.test/ch/applications", Assert.Single(platform.CallsTo("MuleCloudHub")).Request.RequestUri!.ToString());
    }

    [Fact]
    public void ProxyUseAsksForTheProxyClients()
    {
        var platform = new StubPlatform();

        // One manager of each kind is built with useProxy: plain CloudHub, CloudHub with
        // isCloudHub2, CloudHub2ConnectionManager and HybridConnectionManager.
        new CloudHubConnectionManager(platform.Factory, "ops", "s3cret", Org, Env, useProxy: true).GetRequest("applications");
        new CloudHubConnectionManager(platform.Factory, "app-id", "app-secret", Org, Env, useProxy: true, isCloudHub2: true).GetRequest();
        new CloudHub2ConnectionManager(platform.Factory, "app-id", "app-secret", Org, Env, useProxy: true).GetRequest();
        new HybridConnectionManager(platform.Factory, "ops", "s3cret", Org, Env, useProxy: true).GetRequest("servers");

        Assert.Single(platform.CallsTo("MuleCloudHubProxy"));
        // Two calls land on MuleCloudHub2Proxy because both CloudHub 2.0 managers are expected to
        // use that client.
        Assert.Equal(2, platform.CallsTo("MuleCloudHub2Proxy").Length);
        Assert.Single(platform.CallsTo("MuleHybridProxy"));
        // None of the plain client names may be used once useProxy is set.
        Assert.Empty(platform.CallsTo("MuleCloudHub"));
        Assert.Empty(platform.CallsTo("MuleCloudHub2"));
        Assert.Empty(platform.CallsTo("MuleHybrid"));
    }
}
