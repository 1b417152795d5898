/*
 * Records audit entries: both Log overloads go through Write, which writes the entry to the
 * application log and then inserts one AuditLogEntry row. The overload taking only a name stores a
 * null user id.
 */
using jalridex.mdss.core.infrastructure;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Logging.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Mddso.Common.Logging;

/// <summary>
/// Stores each audit entry as a row of <c>audit_logs</c> and mirrors it to the application log.
/// A failed write is logged and swallowed, so auditing never fails the audited operation.
/// </summary>
public sealed class AuditLogger(IDbContextFactory<CommonDbContext> contextFactory, ILogger<AuditLogger> logger) : IAuditLogger
{
    public Task Log(LogLevel logLevel, LogType logType, string? userName, string? message,
        CancellationToken cancellationToken = default) =>
        Write(logLevel, logType, null, userName, message, cancellationToken);

    public Task Log(LogLevel logLevel, LogType logType, AuditUser? auditUser, string? message,
        CancellationToken cancellationToken = default) =>
        Write(logLevel, logType, auditUser?.UserId, auditUser?.UserName, message, cancellationToken);

    private async Task Write(LogLevel logLevel, LogType logType, string? userId, string? userName, string? message,
        CancellationToken cancellationToken)
    {
        // This runs before the database write, so the entry still reaches the application log when
        // storing it fails.
        logger.Log(logLevel, "Audit {LogType} by {UserName}: {Message}", logType, userName, message);

        try
        {
            // A new context comes from the factory on each call and is disposed at the end of the
            // try, so concurrent audit writes share no tracked state.
            await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
            context.AuditLogs.Add(new AuditLogEntry
            {
                Level = logLevel,
                LogType = logType,
                UserId = userId,
                UserName = userName,
                Message = message
            });
            // Cancellation through the token reaches the caller, because the filter below excludes
            // OperationCanceledException; any other failure is only logged.
            await context.SaveChangesAsync(cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "Unable to store audit entry {LogType}", logType);
        }
    }
}
