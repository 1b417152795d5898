/*
 * Carries the fields of a scan configuration update event; every property is nullable and can be
 * set only during initialization.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record UpdateScanConfigurationEventDto
{
    public string? Name { get; init; }
    public string? ScanPoolId { get; init; }
    public IEnumerable<string>? Rules { get; init; }
    public string? UserAgent { get; init; }
}
