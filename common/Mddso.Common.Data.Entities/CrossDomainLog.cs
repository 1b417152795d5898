namespace Mddso.Common.Data.Entities;

/// <summary>
/// One step record of a cross-domain transfer (table <c>cross_domain_logs</c>).
/// </summary>
public class CrossDomainLog
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public string TransmissionId { get; set; } = string.Empty;

    public string StorageId { get; set; } = string.Empty;

    public string? StorageName { get; set; }

    public CrossDomainLogStep Step { get; set; }

    public CrossDomainLogStatus Status { get; set; }

    /// <summary>
    /// When the step was logged (UTC).
    /// </summary>
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;

    public string? LowsideRepositoryName { get; set; }

    public string? HighsideRepositoryName { get; set; }

    public string? Reference { get; set; }

    public string? ExceptionMessage { get; set; }

    public string? TenantId { get; set; }
}
