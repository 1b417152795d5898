using Mddso.Common.Classes;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Mddso.Common.Grpc.Server;

/// <summary>
/// Serves <see cref="InternalFileTransferService"/> on the service's gRPC port
/// (<see cref="CommonEnvironmentVariables.GrpcHttpPort"/>, plain-text HTTP/2), the address a service gives
/// its siblings when it tells them of a file to pull. Each download gets the service's own
/// <see cref="IFileTransferStrategy"/>, resolved in a scope of the service's container.
/// </summary>
public sealed class InternalFileTransferServerHost(IServiceProvider services, ILogger<InternalFileTransferServerHost> logger)
    : IHostedService
{
    private WebApplication? app;

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        var port = CommonEnvironmentVariables.GrpcHttpPort;
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenAnyIP(port, o => o.Protocols = HttpProtocols.Http2));
        builder.Services.AddGrpc();
        builder.Services.AddSingleton(services.GetRequiredService<ILoggerFactory>());
        builder.Services.AddScoped(_ => services.CreateScope());
        builder.Services.AddScoped(sp => sp.GetRequiredService<IServiceScope>().ServiceProvider.GetRequiredService<IFileTransferStrategy>());
        app = builder.Build();
        app.MapGrpcService<InternalFileTransferService>();
        await app.StartAsync(cancellationToken);
        logger.LogInformation("Internal file transfer is served on port {Port}.", port);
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
