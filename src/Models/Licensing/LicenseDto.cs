/*
 * Holds the details of one licence, all required at creation: product identity, expiry, two
 * deployment ids, activation key, raw licence content and developer limit.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Models.Licensing;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public sealed record LicenseDto
{
    public required string ProductId { get; init; }
    public required string ProductName { get; init; }
    /// <summary>
    /// Stored as a plain long; this record sets neither its unit nor its epoch.
    /// </summary>
    public required long Expiration { get; init; }
    public required string DeploymentId { get; init; }
    public required string CurrentDeploymentId { get; init; }
    public required string ActivationKey { get; init; }
    public required string LicenseContent { get; init; }
    /// <summary>
    /// Held as an int, with no range enforced by the record itself.
    /// </summary>
    public required int MaxDevelopers { get; init; }
}
