// Stand-in for the platform's logging service, audit part: answers the gateway's RetrieveLogsRpcEvent
// (exchange "gateway_logging") from the audit_logs rows the gateway's IAuditLogger writes, with the
// audit API's own log types and categories. Not the real service.
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Enums.Audit;
using Jalridex.Mddso.Api.EventBus.Events.Audit;
using Jalridex.Mddso.Api.Models.Audit;
using Mddso.Common.Data.Contexts;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Jalridex.StandIn.Services.Audit;

/// <summary>
/// Pages the stored audit entries newest first, filtered by the audit log type, category, level and
/// search text of one <see cref="AuditLogFilter"/> (numbers in text form, as the gateway sends them).
/// </summary>
internal sealed class AuditStandIn(
    IEventBusFactory eventBusFactory,
    IDbContextFactory<CommonDbContext> contextFactory,
    ILogger<AuditStandIn> logger) : IHostedService
{
    /// <summary>
    /// The audit log type and category each kind of entry the gateway writes is listed under.
    /// </summary>
    private static readonly Dictionary<LogType, (AuditLogType Type, AuditCategoryType Category)> Kinds = new()
    {
        [LogType.Authentication] = (AuditLogType.LoggedIn, AuditCategoryType.Authentication),
        [LogType.Logout] = (AuditLogType.LoggedOut, AuditCategoryType.Authentication),
        [LogType.Create_User] = (AuditLogType.UserCreated, AuditCategoryType.Users),
        [LogType.Update_User] = (AuditLogType.UserUpdated, AuditCategoryType.Users),
        [LogType.UpdateCurrentUserPassword] = (AuditLogType.UserUpdated, AuditCategoryType.Users),
        [LogType.Delete_User] = (AuditLogType.UserRemoved, AuditCategoryType.Users),
        [LogType.ApiKeyAdded] = (AuditLogType.ApiKeyAdd, AuditCategoryType.Settings),
        [LogType.ApiKeyUpdated] = (AuditLogType.ApiKeyUpdate, AuditCategoryType.Settings),
        [LogType.ApiKeyDeleted] = (AuditLogType.ApiKeyDelete, AuditCategoryType.Settings),
        [LogType.SMTP_SERVERS] = (AuditLogType.Smtp, AuditCategoryType.Notifications),
        [LogType.JIRA_CONNECTION] = (AuditLogType.Notifications, AuditCategoryType.Notifications),
        [LogType.TeamsConnectionDeleted] = (AuditLogType.Notifications, AuditCategoryType.Notifications),
        [LogType.CONNECTION_DELETE] = (AuditLogType.ServiceRemoved, AuditCategoryType.ServiceUnits),
        [LogType.TELEMETRY_SETTINGS_UPDATED] = (AuditLogType.Other, AuditCategoryType.Settings),
        [LogType.TELEMETRY_COLLECTOR_ADDED] = (AuditLogType.Other, AuditCategoryType.Settings),
        [LogType.TELEMETRY_COLLECTOR_REMOVED] = (AuditLogType.Other, AuditCategoryType.Settings),
        [LogType.ExternalLoggerAdded] = (AuditLogType.ExternalLoggerAdd, AuditCategoryType.Settings),
        [LogType.ExternalLoggerModified] = (AuditLogType.ExternalLoggerUpdate, AuditCategoryType.Settings),
        [LogType.ExternalLoggerRemoved] = (AuditLogType.ExternalLoggerDelete, AuditCategoryType.Settings),
        [LogType.Scan] = (AuditLogType.FileScanned, AuditCategoryType.Processes),
        [LogType.ScanDelete] = (AuditLogType.ScanDelete, AuditCategoryType.Processes),
        [LogType.ScanScheduled] = (AuditLogType.ProcessStarted, AuditCategoryType.Processes),
        [LogType.ScanConfigurationDelete] = (AuditLogType.ScanConfigurationDelete, AuditCategoryType.Settings),
        [LogType.REAL_TIME_PROTECTION] = (AuditLogType.Other, AuditCategoryType.Processes),
        [LogType.Msg] = (AuditLogType.Other, AuditCategoryType.Processes),
        [LogType.MessageThisLevelIsWhenPublished] = (AuditLogType.Other, AuditCategoryType.Processes),
        [LogType.LicenseActivationWeb] = (AuditLogType.OnlineLicenseActivated, AuditCategoryType.Settings),
        [LogType.LicenseActivationForm] = (AuditLogType.OfflineLicenseActivated, AuditCategoryType.Settings),
        [LogType.LicenseDeactivation] = (AuditLogType.LicenseDeactivated, AuditCategoryType.Settings),
    };

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        var bus = await eventBusFactory.CreateEventBus(new EventBusConfig(), cancellationToken);
        await bus.SubscribeRpc<RetrieveLogsRpcEvent, RetrieveLogsRpcResponse>(
            AuditEvents.GetOptions(AuditEvents.RetrieveLogs), RetrieveLogs, cancellationToken);
        logger.LogInformation("Audit stand-in is answering on the gateway's audit-log route.");
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    private static (AuditLogType Type, AuditCategoryType Category) KindOf(LogType logType) =>
        Kinds.TryGetValue(logType, out var kind) ? kind : (AuditLogType.Other, AuditCategoryType.Other);

    private async Task<RetrieveLogsRpcResponse> RetrieveLogs(RetrieveLogsRpcEvent request, CancellationToken cancellationToken)
    {
        if (request.StartIndex < 0 || request.Count < 0)
        {
            return Refuse("Start and count must not be negative.");
        }

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var query = context.AuditLogs.AsNoTracking();
        var filter = request.AuditLogFilter;
        if (!string.IsNullOrEmpty(filter?.LogType))
        {
            if (!int.TryParse(filter.LogType, out var type) || !Enum.IsDefined((AuditLogType)type))
            {
                return Refuse($"Unknown audit log type '{filter.LogType}'.");
            }

            var logTypes = LogTypesWhere(k => k.Type == (AuditLogType)type);
            query = query.Where(e => logTypes.Contains(e.LogType));
        }

        if (!string.IsNullOrEmpty(filter?.CategoryType))
        {
            if (!int.TryParse(filter.CategoryType, out var category) || !Enum.IsDefined((AuditCategoryType)category))
            {
                return Refuse($"Unknown audit category '{filter.CategoryType}'.");
            }

            var logTypes = LogTypesWhere(k => k.Category == (AuditCategoryType)category);
            query = query.Where(e => logTypes.Contains(e.LogType));
        }

        if (!string.IsNullOrEmpty(filter?.LogLevel))
        {
            // The audit levels (Verbose..Fatal) have the numbers of the stored levels (Trace..Critical).
            if (!int.TryParse(filter.LogLevel, out var level) || !Enum.IsDefined((AuditLogLevel)level))
            {
                return Refuse($"Unknown audit log level '{filter.LogLevel}'.");
            }

            query = query.Where(e => e.Level == (LogLevel)level);
        }

        if (!string.IsNullOrWhiteSpace(filter?.SearchText))
        {
            // The text is looked for in the message, the user name and the kind's name, as rendered.
            var text = filter.SearchText.Trim();
            var pattern = "%" + text.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%";
            var named = Enum.GetValues<LogType>().Where(t => t.ToString().Contains(text, StringComparison.OrdinalIgnoreCase)).ToList();
            query = query.Where(e => EF.Functions.ILike(e.Message ?? "", pattern, "\\")
                                     || EF.Functions.ILike(e.UserName ?? "", pattern, "\\")
                                     || named.Contains(e.LogType));
        }

        var total = await query.LongCountAsync(cancellationToken);
        var rows = await query.OrderByDescending(e => e.Timestamp).ThenBy(e => e.Id)
            .Skip(request.StartIndex).Take(request.Count).ToListAsync(cancellationToken);

        return new RetrieveLogsRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            TotalCount = total,
            Entries = rows.Select(e =>
            {
                var (type, category) = KindOf(e.LogType);
                return new AuditLogRpcMessage
                {
                    Id = e.Id,
                    Level = (AuditLogLevel)Math.Min((int)e.Level, (int)AuditLogLevel.Fatal),
                    RenderedMessage = $"{e.LogType} by {e.UserName ?? "unknown"}: {e.Message}",
                    Properties = new LogPropertiesRpcMessage
                    {
                        LogType = type,
                        Category = category,
                        EventTimestamp = e.Timestamp,
                        UserId = e.UserId ?? string.Empty,
                        UserName = e.UserName ?? string.Empty
                    }
                };
            }).ToList()
        };
    }

    /// <summary>
    /// The stored kinds listed under a type or category; entries of unlisted kinds count as Other.
    /// </summary>
    private static List<LogType> LogTypesWhere(Func<(AuditLogType Type, AuditCategoryType Category), bool> predicate) =>
        Enum.GetValues<LogType>().Distinct().Where(t => predicate(KindOf(t))).ToList();

    private static RetrieveLogsRpcResponse Refuse(string message) => new()
    {
        Result = RpcResponse.ResultType.BadRequest,
        ResponseKey = "REST_API_MSG_INVALID_FILTER",
        ResponseMessage = message
    };
}
