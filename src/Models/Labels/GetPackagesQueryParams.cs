using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Models.Labels;

/// <summary>
/// Query-string filters of the package listing; every filter is optional.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record GetPackagesQueryParams
{
    public string? Name { get; init; }
    public string? Ecosystem { get; init; }
    public string? Version { get; init; }
    public List<string>? Vulnerabilities { get; init; }
    public List<string>? LicenseRisks { get; init; }
    public string? Connection { get; init; }
    public string? Repository { get; init; }
    public string? Reference { get; init; }
    public string? ScanId { get; init; }
    public string? StepSha256 { get; init; }
    public string? Search { get; init; }

    /// <summary>
    /// True adds the direct files each package was found in.
    /// </summary>
    public bool? IncludeDirectFiles { get; init; }
}
