/*
 * Immutable page of log entries, with flags saying whether a next or previous page exists.
 */
namespace Jalridex.Mddso.Api.Models;

public record CrossDomainLogsPageDto
{
    public required IReadOnlyList<CrossDomainLogEntryDto> Logs { get; init; }
    public required bool HasNextPage { get; init; }
    public required bool HasPreviousPage { get; init; }
}
