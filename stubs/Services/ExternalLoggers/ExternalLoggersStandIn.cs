// Stand-in for the platform's logging service, external-logger part: answers the gateway's
// ModifyExternalLoggerRpcEvent (add, update, delete) and RetrieveExternalLoggersRpcEvent on the shared
// database (table external_loggers). It keeps the sinks; it forwards no logs. Not the real service.
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus.Events.ExternalLoggers;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ModifyResult = Jalridex.Mddso.Api.EventBus.Events.ExternalLoggers.ModifyExternalLoggerRpcResponse.ResultType;

namespace Jalridex.StandIn.Services.ExternalLoggers;

/// <summary>
/// Stores, changes, deletes and lists the external log sinks of the requesting tenant.
/// </summary>
internal sealed class ExternalLoggersStandIn(
    IEventBusFactory eventBusFactory,
    IDbContextFactory<CommonDbContext> contextFactory,
    ILogger<ExternalLoggersStandIn> logger) : IHostedService
{
    /// <summary>
    /// jsonb reorders keys, so the settings' "$type" may come back after the other properties.
    /// </summary>
    private static readonly JsonSerializerOptions StoredJson = new() { AllowOutOfOrderMetadataProperties = true };

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        var bus = await eventBusFactory.CreateEventBus(new EventBusConfig(), cancellationToken);
        await bus.SubscribeRpc<ModifyExternalLoggerRpcEvent, ModifyExternalLoggerRpcResponse>(
            ExternalLoggerEvents.GetOptions(ExternalLoggerEvents.ModifyExternalLogger), Modify, cancellationToken);
        await bus.SubscribeRpc<RetrieveExternalLoggersRpcEvent, RetrieveExternalLoggersRpcResponse>(
            ExternalLoggerEvents.GetOptions(ExternalLoggerEvents.RetrieveExternalLoggers), Retrieve, cancellationToken);
        logger.LogInformation("External-logger stand-in is answering on the gateway's external-logger routes.");
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    private async Task<RetrieveExternalLoggersRpcResponse> Retrieve(RetrieveExternalLoggersRpcEvent request,
        CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var rows = await context.ExternalLoggers.AsNoTracking().Where(e => e.TenantId == request.TenantId)
            .OrderBy(e => e.Id).ToListAsync(cancellationToken);
        return new RetrieveExternalLoggersRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            Entries = rows.Select(ToMessage).ToList()
        };
    }

    private async Task<ModifyExternalLoggerRpcResponse> Modify(ModifyExternalLoggerRpcEvent request, CancellationToken cancellationToken)
    {
        var config = request.Config;
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var tenantLoggers = context.ExternalLoggers.Where(e => e.TenantId == request.TenantId);
        ExternalLogger? row = null;
        if (request.OperationType is not ExternalLoggerOperationType.Add)
        {
            row = await tenantLoggers.FirstOrDefaultAsync(e => e.Id == config.Id, cancellationToken);
            if (row is null)
            {
                return Reply(ModifyResult.FailedNotFound, $"No external logger has the id '{config.Id}'.");
            }
        }

        switch (request.OperationType)
        {
            case ExternalLoggerOperationType.Delete:
                context.ExternalLoggers.Remove(row!);
                await context.SaveChangesAsync(cancellationToken);
                return Reply(ModifyResult.Success, "External logger deleted.", ToMessage(row!));

            case ExternalLoggerOperationType.Add or ExternalLoggerOperationType.Update:
                var settings = JsonSerializer.Serialize(config.ConnectionSettings);
                var loggerType = (int)config.LoggerType.Value;
                if (await Test(config.ConnectionSettings, cancellationToken) is { } failure)
                {
                    return failure;
                }

                // Compared as stored (jsonb), so key order and spacing do not matter.
                var same = await tenantLoggers.AnyAsync(e => e.LoggerType == loggerType && e.Id != config.Id
                    && EF.Functions.JsonContains(e.ConnectionSettings, settings)
                    && EF.Functions.JsonContained(e.ConnectionSettings, settings), cancellationToken);
                if (same)
                {
                    return Reply(ModifyResult.FailedSameConfiguration, "An external logger with these settings exists already.");
                }

                row ??= context.ExternalLoggers.Add(new ExternalLogger { TenantId = request.TenantId }).Entity;
                row.LoggerType = loggerType;
                row.IsEnabled = config.IsEnabled;
                row.ConnectionSettings = settings;
                await context.SaveChangesAsync(cancellationToken);
                return Reply(ModifyResult.Success,
                    request.OperationType is ExternalLoggerOperationType.Add ? "External logger added." : "External logger updated.",
                    ToMessage(row));

            default:
                return Reply(ModifyResult.Failed, $"Operation {request.OperationType} is not supported.");
        }
    }

    /// <summary>
    /// A syslog sink needs a port and a server name that resolves; null when the settings pass.
    /// </summary>
    private static async Task<ModifyExternalLoggerRpcResponse?> Test(ExternalLoggerConnectionSettingsRpcMessage? settings,
        CancellationToken cancellationToken)
    {
        if (settings is not SyslogUdpConnectionSettingsRpcMessage syslog)
        {
            return null;
        }

        if (syslog.Port is < 1 or > IPEndPoint.MaxPort)
        {
            return Reply(ModifyResult.Failed, $"Port {syslog.Port} is not a UDP port.");
        }

        if (string.IsNullOrWhiteSpace(syslog.ServerAddress))
        {
            return Reply(ModifyResult.FailedToTestConfiguration, "No server address is given.");
        }

        try
        {
            await Dns.GetHostAddressesAsync(syslog.ServerAddress, cancellationToken);
            return null;
        }
        catch (Exception e) when (e is SocketException or ArgumentException)
        {
            return Reply(ModifyResult.FailedToTestConfiguration, $"Server '{syslog.ServerAddress}' cannot be resolved: {e.Message}");
        }
    }

    private static ExternalLoggerConfigRpcMessage ToMessage(ExternalLogger row) => new()
    {
        Id = row.Id,
        IsEnabled = row.IsEnabled,
        LoggerType = ExternalLoggerType.From((ExternalLoggerTypeDto)row.LoggerType),
        ConnectionSettings = JsonSerializer.Deserialize<ExternalLoggerConnectionSettingsRpcMessage>(row.ConnectionSettings, StoredJson)
    };

    private static ModifyExternalLoggerRpcResponse Reply(ModifyResult result, string message,
        ExternalLoggerConfigRpcMessage? config = null) => new()
    {
        Result = result,
        ResponseKey = result is ModifyResult.Success ? "REST_API_MSG_SUCCESS" : "REST_API_MSG_EXTERNAL_LOGGER_" + result,
        ResponseMessage = message,
        Config = config
    };
}
