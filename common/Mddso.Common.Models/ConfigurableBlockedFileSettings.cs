namespace Mddso.Common.Models;

/// <summary>
/// Which findings block a file when a workflow's blocked-file mode is Configurable. Severities are
/// VulnerabilityType names.
/// </summary>
public sealed class ConfigurableBlockedFileSettings
{
    public bool BlockMaliciousContent { get; set; }

    public bool BlockSensitiveData { get; set; }

    public bool BlockVulnerabilities { get; set; }

    public List<string> VulnerabilitySeverities { get; set; } = [];
}
