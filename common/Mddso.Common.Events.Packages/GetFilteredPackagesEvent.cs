/*
 * Every filter field is nullable, so a caller sets only the criteria it needs.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Packages;

/// <summary>
/// Asks the gateway for the packages matching a filter.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class GetFilteredPackagesEvent() : EventBusInternalMessage
{
    public string? Name { get; init; }
    public string? Version { get; init; }
    /// <summary>
    /// Severities and LicenseRisks are lists, so one request can name several values.
    /// </summary>
    public List<string>? Severities { get; init; }
    public List<string>? LicenseRisks { get; init; }
    /// <summary>
    /// Connection, Repository and Reference name a place a package was seen, as in
    /// DeletePackageReferenceEvent.
    /// </summary>
    public string? Connection { get; init; }
    public string? Repository { get; init; }
    public string? Reference { get; init; }
    public string? ScanId { get; init; }
    public string? Search { get; init; }
}
