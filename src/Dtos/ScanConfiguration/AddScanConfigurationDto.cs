/*
 * Carries the input for creating a scan configuration: a required name, scan pool id and rule list
 * plus an optional user agent, with data-annotation attributes bounding the name length and the
 * rules collection. It also holds default names, a rule name and a user agent as constants for
 * default configurations.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using Jalridex.Mddso.Api.ValidationAttributes;
using static Jalridex.Mddso.Api.ValidationAttributes.ScanConfigurationConstants.ScanConfigurationsValidationAttributeConstants;

namespace Jalridex.Mddso.Api.Dtos.ScanConfiguration;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record AddScanConfigurationDto
{
    /// <summary>
    /// ScanConfigurationDto.IsDefaultScanConfigurationPresent matches a configuration's Name
    /// against this exact value.
    /// </summary>
    public const string DefaultMdCoreScanConfigurationName = "Default Scan Configuration";
    public const string DefaultMdCoreScanConfigurationRuleName = "MetaDefender Software Supply Chain";
    public const string DefaultMdCoreScanConfigurationUserAgent = "mdssc";

    public const string DefaultMdCloudScanConfigurationName = "multiscan, unarchive";

    [MinLength(MinScanConfigurationNameFieldLength), MaxLength(MaxScanConfigurationNameFieldLength)]
    public required string Name { get; init; }

    public required string ScanPoolId { get; init; }

    [CollectionMaxCount(MaxScanConfigurationRulesCount), CollectionValuesMaxLength(MaxScanConfigurationFieldLength)]
    public required IEnumerable<string> Rules { get; init; }

    public string? UserAgent { get; init; }
}
