/*
 * Carries a partial update of a scan configuration: every member is optional, and the same length
 * and count limits as on creation apply to whatever is supplied.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using Jalridex.Mddso.Api.ValidationAttributes;
using static Jalridex.Mddso.Api.ValidationAttributes.ScanConfigurationConstants.ScanConfigurationsValidationAttributeConstants;

namespace Jalridex.Mddso.Api.Dtos.ScanConfiguration;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record UpdateScanConfigurationDto
{
    /// <summary>
    /// MinLength and MaxLength both accept null, so an omitted Name passes validation.
    /// </summary>
    [MinLength(MinScanConfigurationNameFieldLength), MaxLength(MaxScanConfigurationNameFieldLength)]
    public string? Name { get; init; }

    public string? ScanPoolId { get; init; }

    [CollectionMaxCount(MaxScanConfigurationRulesCount), CollectionValuesMaxLength(MaxScanConfigurationFieldLength)]
    public IEnumerable<string>? Rules { get; init; }

    public string? UserAgent { get; init; }
}
