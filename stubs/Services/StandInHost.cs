// Builds the stand-in services' host: each sibling service the gateway calls is a hosted service here.
using Jalridex.Mddso.Api.Configuration;
using jalridex.mdss.eventbus.common;
using Jalridex.StandIn.Services.Accounts;
using Jalridex.StandIn.Services.Audit;
using Jalridex.StandIn.Services.Core;
using Jalridex.StandIn.Services.CrossDomain;
using Jalridex.StandIn.Services.Discovery;
using Jalridex.StandIn.Services.ExternalLoggers;
using Jalridex.StandIn.Services.Installer;
using Jalridex.StandIn.Services.Jira;
using Jalridex.StandIn.Services.Notifications;
using Jalridex.StandIn.Services.Ocm;
using Jalridex.StandIn.Services.Scanning;
using Jalridex.StandIn.Services.Storages;
using Jalridex.StandIn.Services.UserManagement;
using Jalridex.StandIn.Services.Webhooks;
using Jalridex.StandIn.Services.WorkflowManager;
using Mddso.Common.Data.Caching;
using Mddso.Common.Data;
using Mddso.Common.Grpc.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Jalridex.StandIn.Services;

/// <summary>Host of the stand-in services; tests start it in-process.</summary>
public static class StandInHost
{
    public static IHost Build(string[] args)
    {
        var builder = Host.CreateApplicationBuilder(args);
        // Every SQL statement at Information would bury the stand-ins' own lines (e.g. the logged
        // reset-password mail); statements are still logged when they fail.
        builder.Logging.AddFilter("Microsoft.EntityFrameworkCore.Database.Command", LogLevel.Warning);
        var connectionString = Environment.GetEnvironmentVariable("POSTGRESQL_URL")
            ?? throw new InvalidOperationException("POSTGRESQL_URL is not set.");
        var services = builder.Services;
        services.AddCommonData(connectionString);
        services.AddDistributedCache();

        // The installer runs first: the schema and keys must exist before any other stand-in answers.
        services.AddHostedService<InstallerStandIn>();

        services.AddEventBus();
        services.AddHostedService<UserManagementStandIn>();
        services.AddHostedService<NotificationsStandIn>();
        services.AddHostedService<AuditStandIn>();
        services.AddHostedService<ExternalLoggersStandIn>();
        services.AddHostedService<OcmConsoleStandIn>();
        services.AddHostedService<WorkflowManagerStandIn>();
        services.AddSingleton<CoreEngineState>().AddHostedService<CoreStandIn>();
        services.AddHostedService<StoragesStandIn>();
        services.AddHostedService<StorageInfoStandIn>();
        services.AddAccountCachedProvider().AddHostedService<AccountsStandIn>();
        services.AddHostedService<ScanWorkerStandIn>();
        services.AddHostedService<JiraStandIn>();
        services.AddHostedService<WebhookMetadataStandIn>().AddHostedService<WebhookDiscoveryStandIn>();
        services.AddHostedService<LowsideBundleStandIn>().AddHostedService<LowsideSyncStandIn>();
        services.AddSingleton<IInternalFileTransferClient, InternalFileTransferClient>()
            .AddHostedService<HighsideBundleStandIn>();
        return builder.Build();
    }
}
