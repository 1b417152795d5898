/*
 * Extends the shared service fields with an id, credentials type, scan workflow id, optional
 * domain and real-time protection status.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record GetServiceDto : ServiceDto
{
    public required string Id { get; init; }

    /// <summary>
    /// Held as a plain integer.
    /// </summary>
    public required int CredentialsType { get; init; }

    public required string ScanWorkflowId { get; init; }

    public string? Domain { get; set; }

    public ServiceRealTimeProtectionStatus RealTimeStatus { get; set; }
}
