/*
 * Carries a partial update of a scan instance's URL, API key and timeout.
 */
using System.Diagnostics.CodeAnalysis;
using Jalridex.Mddso.Api.Extensions;

namespace Jalridex.Mddso.Api.Dtos.ScanInstance;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record UpdateScanInstanceDto
{
    private readonly string? _url;
    public string Url
    {
        get => _url ?? string.Empty;
        // Null becomes an empty string without normalizing, so Url never reads as null.
        init => _url = value == null ? string.Empty : value.NormalizeUrl();
    }

    public string? ApiKey { get; init; }

    public TimeSpan? Timeout { get; init; }
}
