using Jalridex.StandIn.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Hosting;

namespace Jalridex.Mddso.Api.Tests;

/// <summary>
/// Starts the stand-in services and the gateway as Program.cs joins it, against the PostgreSQL, Redis and
/// RabbitMQ that .ci/run starts (settings from .ci/env, with the same defaults here).
/// </summary>
public sealed class GatewayFixture : IAsyncLifetime
{
    private IHost? standIns;

    public WebApplicationFactory<Program> Factory { get; private set; } = null!;

    public HttpClient Client { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        SetDefault("POSTGRESQL_URL", "Host=localhost;Port=5432;Database=mddso;Username=postgres;Password=postgres");
        SetDefault("CACHE_SERVICE_URL", "localhost");
        SetDefault("CACHE_SERVICE_PORT", "6379");
        SetDefault("RABBITMQ_URL", "amqp://guest:guest@localhost:5672/");
        SetDefault("BUILD_VERSION", "1.0.0");

        standIns = StandInHost.Build([]);
        await standIns.StartAsync();

        // Production, as deployed: no development-only service validation or CORS.
        Factory = new WebApplicationFactory<Program>().WithWebHostBuilder(host => host.UseEnvironment("Production"));
        Client = Factory.CreateClient();
    }

    public async Task DisposeAsync()
    {
        Client.Dispose();
        await Factory.DisposeAsync();
        if (standIns != null)
        {
            await standIns.StopAsync();
            standIns.Dispose();
        }
    }

    private static void SetDefault(string name, string value)
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name)))
        {
            Environment.SetEnvironmentVariable(name, value);
        }
    }
}

[CollectionDefinition(Name)]
public sealed class GatewayCollection : ICollectionFixture<GatewayFixture>
{
    public const string Name = "gateway";
}
