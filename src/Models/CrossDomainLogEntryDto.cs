/*
 * Immutable record for one cross-domain transmission log entry. It holds the transmission ID,
 * optional connection and repository details, per-step statuses, the current step and status, a
 * timestamp, byte progress, an optional error and an ongoing flag.
 */
using Mddso.Common.Data.Entities;

namespace Jalridex.Mddso.Api.Models;

public record CrossDomainLogEntryDto
{
    public required string TransmissionId { get; init; }
    public string? HighsideConnection { get; init; }
    public string? LowsideConnection { get; init; }
    public string? LowsideRepository { get; init; }
    public string? LowsideReference { get; init; }
    public required IReadOnlyList<CrossDomainStepStatusDto> Steps { get; init; }
    public required CrossDomainLogStep Step { get; init; }
    public required CrossDomainLogStatus Status { get; init; }
    public required DateTime Timestamp { get; init; }
    /// <summary>
    /// BytesDone and BytesTotal are plain longs; the record enforces no range or ordering between
    /// them.
    /// </summary>
    public required long BytesDone { get; init; }
    public required long BytesTotal { get; init; }
    public string? Error { get; init; }
    public required bool Ongoing { get; init; }
}
