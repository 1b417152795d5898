namespace Jalridex.Mddso.Api.Models;

/// <summary>
/// Archiving progress snapshot: <c>Processed</c> is the number of files that reached the
/// archived stage, <c>Total</c> the number of files in the snapshot scope.
/// </summary>
public sealed record ArchivePendingDto(int? Processed, int? Total);
