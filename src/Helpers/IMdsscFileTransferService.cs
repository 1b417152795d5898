using Microsoft.Extensions.Options;
using Mddso.Common.Extensions;
using Mddso.Common.Grpc.Client;
using Jalridex.Mddso.Api.SettingsOptions;

namespace Jalridex.Mddso.Api.Helpers;

/// <summary>
/// Interface for file transfer service from lowside to MDDSO highside.
/// </summary>
public interface IMdsscFileTransferService
{
    /// <summary>
    /// Used to execute file transfer from direct lowside to MDDSO highside over gRPC.
    /// </summary>
    /// <param name="highsideUrl">MDDSO highside API Address.</param>
    /// <param name="highsideToken">MDDSO highside token secret.</param>
    /// <param name="transmissionId">Transmission Id.</param>
    /// <param name="fileDownloadStream">File Download Stream.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Task.</returns>
    public Task TransferAsync(string highsideUrl,
        string highsideToken,
        string transmissionId,
        InternalFileDownloadStream fileDownloadStream,
        CancellationToken cancellationToken = default);
}
