/*
 * Describes a stored scan configuration as returned by the API, including its resolved scan pool
 * and optional filters, and can tell whether it is the default configuration of a given pool.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using Jalridex.Mddso.Api.Dtos.ScanConfiguration.Type;
using Jalridex.Mddso.Api.Dtos.ScanPool;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Dtos.ScanConfiguration;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record ScanConfigurationDto
{
    public required string Id { get; init; }

    public required string ScanPoolId { get; init; }

    public required IEnumerable<string> Rules { get; init; }

    [EnumDataType(typeof(ScanConfigurationTypeDto))]
    public ScanConfigurationTypeDto Type { get; init; }

    public required string Name { get; init; }

    public required ScanPoolDto ScanPool { get; init; }

    public string? UserAgent { get; init; }

    public required FiltersDto? Filters { get; init; }

    /// <summary>
    /// Ordinal, case-sensitive match: Name "Default Scan Configuration" with ScanPoolId "p1" gives
    /// true for id "p1" and false for "p2".
    /// </summary>
    public bool IsDefaultScanConfigurationPresent(string id) => Name == AddScanConfigurationDto.DefaultMdCoreScanConfigurationName && ScanPoolId == id;
}
