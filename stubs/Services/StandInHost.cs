// Builds the stand-in services' host: each sibling service the gateway calls is a hosted service here.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Jalridex.StandIn.Services;

/// <summary>Host of the stand-in services; tests start it in-process.</summary>
public static class StandInHost
{
    public static IHost Build(string[] args)
    {
        var builder = Host.CreateApplicationBuilder(args);
        return builder.Build();
    }
}
