/*
 * Carries the scan id, archive and package flags, and optional page, page size and search text for
 * selecting scanned files.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Scans.GetFiles;

public class GetFilesByScanIdQuery : IRequest<GetFilesResponse>
{
    public required string ScanId { get; init; }
    public required bool IncludeArchives { get; init; }
    public required bool IncludePackages { get; init; }
    public int? Page { get; init; }
    public int? PageSize { get; init; }
    public string? Search { get; init; }
}
