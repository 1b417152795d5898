/*
 * Carries the input for registering a scan instance in a pool, normalizing the URL as it is
 * assigned.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using Jalridex.Mddso.Api.Extensions;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Dtos.ScanInstance;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record AddScanInstanceDto
{
    private readonly string? _url;

    public required string ScanPoolId { get; init; }

    public required string Url
    {
        // Reads as an empty string whenever the backing field holds null.
        get => _url ?? string.Empty;
        // Normalized once on assignment, so every read returns the stored form.
        init => _url = value.NormalizeUrl();
    }

    public string? ApiKey { get; init; }

    public required TimeSpan Timeout { get; init; }

    [EnumDataType(typeof(ScanInstanceTypeDto))]
    public required ScanInstanceTypeDto ScanInstanceType { get; init; }
}
