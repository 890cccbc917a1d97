// Calls each connection manager once against the Anypoint and mmc-support stand-in in stubs/.
using Microsoft.Extensions.DependencyInjection;
using MuleConnectionManagers.Managers;
using MuleConnectionManagers.Models;
using Stubs;
using System;
using System.Net.Http;

var stub = new AnypointStub();
stub.Users["ops"] = "s3cret";
stub.ConnectedApps["app-id"] = "app-secret";

var services = new ServiceCollection();
foreach (var name in AnypointStub.ClientNames)
{
    services.AddHttpClient(name).ConfigurePrimaryHttpMessageHandler(() => stub.CreateHandler(name));
}
var factory = services.BuildServiceProvider().GetRequiredService<IHttpClientFactory>();

const string org = "org-1", env = "env-1";

var mule = new ApiConnectionManager(factory, "localhost", "8081") { Timeout = 10 };
Print("Mule app PUT", mule.PutRequest("config", "{\"logLevel\":\"INFO\"}"));
Print("Mule app GET", mule.GetRequest("config"));

var cloudHub = new CloudHubConnectionManager(factory, "ops", "s3cret", org, env, environment: "Sandbox");
Print("CloudHub 1.0 (password) POST", cloudHub.PostRequest("applications", "{\"domain\":\"orders\"}"));

var cloudHubApp = new CloudHubConnectionManager(factory, "app-id", "app-secret", org, env, useConnectedApps: true);
Print("CloudHub 1.0 (connected app) GET", cloudHubApp.GetRequest("applications"));

var cloudHub2 = new CloudHub2ConnectionManager(factory, "app-id", "app-secret", org, env);
Print("CloudHub 2.0 POST", cloudHub2.PostRequest("", "{\"name\":\"orders-v2\"}"));

var cloudHub2ByFlag = new CloudHubConnectionManager(factory, "app-id", "app-secret", org, env, isCloudHub2: true);
Print("CloudHub 2.0 (isCloudHub2) GET", cloudHub2ByFlag.GetRequest());

var hybrid = new HybridConnectionManager(factory, "ops", "s3cret", org, env);
Print("Hybrid POST", hybrid.PostRequest("servers", "{\"name\":\"mule-01\"}"));
Print("Hybrid GET", hybrid.GetRequest("servers"));

var monitoring = new HybridConnectionManager(factory, "app-id", "app-secret", org, env, useConnectedAppsAuth: true);
Print("Monitoring POST", monitoring.PostMonitoringRequest("query", "{\"query\":\"SELECT avg(cpu) FROM jvm\"}"));
Print("Monitoring GET", monitoring.GetMonitoringRequest("query"));

static void Print(string title, ApiResponse response) =>
    Console.WriteLine($"{title}: {(int)response.StatusCode} {response.StatusCode} {response.Body ?? response.Exception?.Message}");
