using Jalridex.Mddso.Api.Dtos.ScanPool;

namespace Jalridex.Mddso.Api.Helpers.ScanHelpers;

/// <summary>
/// Interface to provide helper methods for ScanPool-related operations.
/// </summary>
public interface IScanPoolHelper
{
    /// <summary>
    /// Returns one scan pool by ID. The sanitize flag is off by default, so callers must ask for it
    /// explicitly.
    /// </summary>
    public Task<ScanPoolDto> GetSingleScanPoolRpcResponse(string id,
        bool sanitize = false, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Returns all scan pools. The sanitize flag is off by default, as in
    /// GetSingleScanPoolRpcResponse.
    /// </summary>
    public Task<IEnumerable<ScanPoolDto>> GetMultipleScanPoolRpcResponse(bool sanitize = false, CancellationToken cancellationToken = default);
}
