// Base of the stand-ins for outside servers that the gateway reaches over HTTP or gRPC (the scanning engine's
// REST API, Jira, the OCM console, the storage gRPC service): each is a small Kestrel listener inside this
// program, at the address its own setting names (a local default). Not the real servers.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Jalridex.StandIn.Services;

/// <summary>
/// Starts a listener on the URL in the environment variable <paramref name="urlVariable"/>, or
/// <paramref name="defaultUrl"/> when it is not set, and maps the stand-in's routes on it.
/// </summary>
public abstract class LocalListenerStandIn(string urlVariable, string defaultUrl, ILogger logger) : IHostedService
{
    private WebApplication? app;

    /// <summary>The listener's address.</summary>
    public string Url { get; } = UrlOf(urlVariable, defaultUrl);

    /// <summary>The URL a listener's setting names, or its default when the setting is not set.</summary>
    public static string UrlOf(string urlVariable, string defaultUrl) =>
        Environment.GetEnvironmentVariable(urlVariable) is { Length: > 0 } url ? url : defaultUrl;

    /// <summary>HTTP/2 only for a plain-text gRPC server; HTTP/1.1 otherwise.</summary>
    protected virtual HttpProtocols Protocols => HttpProtocols.Http1;

    /// <summary>Services of the listener's own container (e.g. AddGrpc).</summary>
    protected virtual void AddServices(IServiceCollection services)
    {
    }

    /// <summary>Maps the routes the gateway calls.</summary>
    protected abstract void Map(WebApplication listener);

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(Url);
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureEndpointDefaults(o => o.Protocols = Protocols));
        AddServices(builder.Services);
        app = builder.Build();
        Map(app);
        await app.StartAsync(cancellationToken);
        logger.LogInformation("{StandIn} listens on {Url} (setting {Variable}).", GetType().Name, Url, urlVariable);
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        if (app != null)
        {
            await app.StopAsync(cancellationToken);
            await app.DisposeAsync();
        }
    }
}
