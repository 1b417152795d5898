// Stand-in for the gateway's sibling services (user management, workflow manager, storages, notifications,
// audit log, job dispatcher, accounts, discovery, the installer's seeding). Not the real services: one small
// program that answers the same bus routes on the shared database. See StandInHost.
using Microsoft.Extensions.Hosting;

namespace Jalridex.StandIn.Services;

internal static class StandInProgram
{
    private static async Task Main(string[] args) => await StandInHost.Build(args).RunAsync();
}
