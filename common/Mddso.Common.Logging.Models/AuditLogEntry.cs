using jalridex.mdss.core.infrastructure;
using Microsoft.Extensions.Logging;

namespace Mddso.Common.Logging.Models;

/// <summary>
/// One audit entry (table <c>audit_logs</c>), written by <see cref="IAuditLogger"/> and read back
/// by the logging service.
/// </summary>
public class AuditLogEntry
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    /// <summary>
    /// When the entry was written (UTC).
    /// </summary>
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;

    public LogLevel Level { get; set; }

    public LogType LogType { get; set; }

    public string? UserId { get; set; }

    public string? UserName { get; set; }

    public string? Message { get; set; }
}
