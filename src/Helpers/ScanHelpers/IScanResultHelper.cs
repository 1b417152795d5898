using Jalridex.Mddso.Api.Dtos.Scan;
using Jalridex.Mddso.Api.Mediator.Scans.GetScans;
using ScanComposite = Mddso.Common.Data.Composites.ScanCompositeBase.ScanComposite;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Helpers.ScanHelpers;

/// <summary>
/// Helpers that reduce scan result sets to the latest scans and build the scan query response for a
/// storage.
/// </summary>
public interface IScanResultHelper
{
    /// <summary>
    /// Gets the latest scans from a collection of scans.
    /// </summary>
    /// <param name="scanStack">The collection of scans to process.</param>
    /// <param name="scanProperties">The scan properties.</param>
    /// <returns>A collection of ScanResultDto objects representing the latest scans.</returns>
    public IEnumerable<ScanResultDto> GetLatestScans(IEnumerable<ScanResultDto> scanStack,
        ScanPropertiesDto scanProperties);
    
    /// <summary>
    /// Retrieves storage scan results based on the provided parameters.
    /// </summary>
    /// <param name="storage">The storage information.</param>
    /// <param name="scansReport">The collection of scan results.</param>
    /// <param name="cancellationToken">The cancellation token for the operation.</param>
    /// <returns>A task representing the asynchronous operation, with a GetScansQueryResponse as the result.</returns>
    public Task<GetScansQueryResponse> GetStorageScanResults(NewStorage storage, IEnumerable<ScanComposite> scansReport,
        CancellationToken cancellationToken);
}
