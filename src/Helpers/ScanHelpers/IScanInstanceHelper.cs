using Jalridex.Mddso.Api.Dtos.ScanInstance;

namespace Jalridex.Mddso.Api.Helpers.ScanHelpers;

/// <summary>
/// Interface to provide helper methods for ScanInstance-related operations.
/// </summary>
public interface IScanInstanceHelper
{
    /// <summary>
    /// Gets a ScanInstance by its URL address.
    /// </summary>
    /// <param name="scanInstanceUrl">The URL address of the ScanInstance.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the ScanInstance.</returns>
    public Task<ScanInstanceDto> GetScanInstanceByUrl(string scanInstanceUrl);
}
