/*
 * Describes a registered scan instance as returned by the API: its id, pool, URL, optional API key
 * and timeout.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.ScanInstance;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record ScanInstanceDto
{
    public required string Id { get; init; }

    public required string ScanPoolId { get; init; }

    public required string Url { get; init; }

    public string? ApiKey { get; init; }

    public required TimeSpan Timeout { get; init; }
}
