namespace Mddso.Common.Data.Entities;

/// <summary>
/// An external log sink kept by the logging service (table <c>external_loggers</c>). LoggerType holds the
/// number of the sink kind; ConnectionSettings holds the kind's settings as the bus carries them (JSON).
/// </summary>
public class ExternalLogger
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    /// <summary>
    /// The tenant the sink belongs to; null when there is none.
    /// </summary>
    public string? TenantId { get; set; }

    public int LoggerType { get; set; }

    public bool IsEnabled { get; set; }

    public string ConnectionSettings { get; set; } = "{}";
}
