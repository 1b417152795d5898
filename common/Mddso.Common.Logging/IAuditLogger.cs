using jalridex.mdss.core.infrastructure;
using Mddso.Common.Logging.Models;
using Microsoft.Extensions.Logging;

namespace Mddso.Common.Logging;

/// <summary>
/// Writes audit entries to the shared audit log.
/// </summary>
public interface IAuditLogger
{
    Task Log(LogLevel logLevel, LogType logType, string? userName, string? message,
        CancellationToken cancellationToken = default);

    Task Log(LogLevel logLevel, LogType logType, AuditUser? auditUser, string? message,
        CancellationToken cancellationToken = default);
}
