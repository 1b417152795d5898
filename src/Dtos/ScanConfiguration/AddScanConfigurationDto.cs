using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using Jalridex.Mddso.Api.ValidationAttributes;

namespace Jalridex.Mddso.Api.Dtos.ScanConfiguration;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record AddScanConfigurationDto
{
    /// <summary>
    /// IsDefaultScanConfigurationPresent matches on this exact string, so changing it changes which
    /// configuration counts as the default.
    /// </summary>
    public const string DefaultMdCoreScanConfigurationName = "Default Scan Configuration";
    public const string DefaultMdCoreScanConfigurationRuleName = "MetaDefender Software Supply Chain";
    public const string DefaultMdCoreScanConfigurationUserAgent = "mdssc";

    public const string DefaultMdCloudScanConfigurationName = "multiscan, unarchive";

    /// <summary>
    /// Name must be 3 to 50 characters long.
    /// </summary>
    [MinLength(3), MaxLength(50)]
    public required string Name { get; init; }

    public required string ScanPoolId { get; init; }

    [CollectionMaxCount(50), CollectionValuesMaxLength(255)]
    public required IEnumerable<string> Rules { get; init; }

    public string? UserAgent { get; init; }
}
