using Microsoft.Extensions.DependencyInjection;
using Stubs;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;

namespace MuleConnectionManagers.Tests;

/// <summary>
/// Wires the stand-in as a caller wires the real platform: every named client the managers ask
/// for, through the real <see cref="IHttpClientFactory"/>.
/// </summary>
internal sealed class StubPlatform
{
    public const string Org = "org-1";
    public const string Env = "env-1";

    public AnypointStub Stub { get; } = new();
    public IHttpClientFactory Factory { get; }

    public StubPlatform()
    {
        Stub.Users["ops"] = "s3cret";
        Stub.ConnectedApps["app-id"] = "app-secret";
        var services = new ServiceCollection();
        foreach (var name in AnypointStub.ClientNames)
        {
            services.AddHttpClient(name).ConfigurePrimaryHttpMessageHandler(() => Stub.CreateHandler(name));
        }
        Factory = services.BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
    }

    /// <summary>A loopback port that nothing listens on.</summary>
    public static int ClosedPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public AnypointCall[] CallsTo(string clientName) => Stub.Calls.Where(c => c.ClientName == clientName).ToArray();

    public static string Header(AnypointCall call, string name) =>
        string.Join(",", call.Request.Headers.TryGetValues(name, out var values) ? values : Enumerable.Empty<string>());
}
