using jalridex.mdss.core.infrastructure;
using System.Text;

namespace Jalridex.Mddso.Api.Models;

/// <summary>
/// Counts and outcome of one scan; BuildLog turns them into a single log line.
/// </summary>
public class ScanStats
{
    /// <summary>
    /// The result of the scan.
    /// </summary>
    public required ScanningState ScanningState { get; init; }

    /// <summary>
    /// Number of CRITICAL vulnerabilities.
    /// </summary>
    public required int Criticals { get; init; }

    /// <summary>
    /// Number of HIGH vulnerabilities.
    /// </summary>
    public required int Highs { get; init; }

    /// <summary>
    /// Number of MEDIUM vulnerabilities.
    /// </summary>
    public required int Mediums { get; init; }

    /// <summary>
    /// Number of LOW vulnerabilities.
    /// </summary>
    public required int Lows { get; init; }

    /// <summary>
    /// Number of UNKNOWN vulnerabilities.
    /// </summary>
    public required int Unknowns { get; init; }

    /// <summary>
    /// The total count of vulnerabilities.
    /// </summary>
    public required int TotalVulnerabilities { get; init; }

    /// <summary>
    /// The number of files with detected secrets.
    /// </summary>
    public required int FilesWithSecrets { get; init; }

    /// <summary>
    /// The number of files with detected malware.
    /// </summary>
    public required int FilesWithMalware { get; init; }

    /// <summary>
    /// The blocked licenses.
    /// </summary>
    public required IEnumerable<global::Mddso.Common.Models.LicenseInfo> BlockedLicenses { get; init; }

    /// <summary>
    /// Only a FAILED scan lists the counts and blocked licenses; any other state yields just "Scan
    /// for {identifier} {state} " with a trailing space.
    /// </summary>
    public string BuildLog(string identifier)
    {
        // Capacity of 200 is an initial size only; the builder grows if the failure summary is
        // longer.
        var log = new StringBuilder(200);
        log.Append($"Scan for {identifier} {this.ScanningState} ");

        if (this.ScanningState == ScanningState.FAILED)
        {
            // Only license ids are logged, so an empty BlockedLicenses gives "blockedLicenses =
            // []".
            var licenseNames = this.BlockedLicenses.Select(l => l.Id);
            var blockedLicenses = string.Join(',', licenseNames) ?? "";
            // Fields are separated by single spaces and the last one has no trailing space, so the
            // line stays parsable as key = value pairs.
            log.Append($"vulnerabilities = {this.TotalVulnerabilities} ");
            log.Append($"criticalVulnerabilities = {this.Criticals} ");
            log.Append($"highVulnerabilities = {this.Highs} ");
            log.Append($"mediumVulnerabilities = {this.Mediums} ");
            log.Append($"lowVulnerabilities = {this.Lows} ");
            log.Append($"unknownVulnerabilities = {this.Unknowns} ");
            log.Append($"filesWithSecrets = {this.FilesWithSecrets} ");
            log.Append($"filesWithMalware = {this.FilesWithMalware} ");
            log.Append($"blockedLicenses = [{blockedLicenses}]");
        }
        return log.ToString();
    }
}
