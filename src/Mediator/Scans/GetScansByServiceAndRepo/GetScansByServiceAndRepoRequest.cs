using MediatR;
using Mddso.Common.Data.Repositories;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Mediator.Scans.GetScansByServiceAndRepo;

/// <summary>
/// Asks for the scan results of one repository of one service (storage).
/// </summary>
public sealed class GetScansByServiceAndRepoRequest : IRequest<GetScansByServiceAndRepoResponse>
{
    public required string ServiceId { get; init; }

    public required string RepositoryId { get; init; }

    /// <summary>
    /// Scans of these types are left out.
    /// </summary>
    public IReadOnlyCollection<ScanType> IgnoredScanTypes { get; init; } = [];
}
