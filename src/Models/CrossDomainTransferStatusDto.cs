/*
 * Immutable transfer snapshot: per-step statuses, bytes done against bytes total, and an optional
 * error message.
 */
namespace Jalridex.Mddso.Api.Models;

public record CrossDomainTransferStatusDto
{
    public required IReadOnlyList<CrossDomainStepStatusDto> Steps { get; init; }
    public required long BytesDone { get; init; }
    public required long BytesTotal { get; init; }
    public string? Error { get; init; }
}
