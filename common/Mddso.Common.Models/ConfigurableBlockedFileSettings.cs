namespace Mddso.Common.Models;

/// <summary>
/// Which findings make a file blocked in the Configurable blocked-file mode. VulnerabilitySeverities
/// names the severities (e.g. "Critical", "High") that block when BlockVulnerabilities is set.
/// </summary>
public sealed class ConfigurableBlockedFileSettings
{
    public bool BlockMaliciousContent { get; init; }

    public bool BlockSensitiveData { get; init; }

    public bool BlockVulnerabilities { get; init; }

    public IReadOnlyList<string> VulnerabilitySeverities { get; init; } = [];
}
