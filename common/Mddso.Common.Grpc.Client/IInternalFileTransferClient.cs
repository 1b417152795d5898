using mddso.common.grpc;

namespace Mddso.Common.Grpc.Client;

/// <summary>
/// Pulls a file from a sibling service over the InternalFileTransfer gRPC service.
/// </summary>
public interface IInternalFileTransferClient
{
    /// <summary>
    /// Starts the download from serviceAddress (a URL, or host[:port] taken as http) and waits for the FileInfo.
    /// </summary>
    Task<StartDownloadResult> StartDownload(string serviceAddress, FileDownloadRequest request, CancellationToken cancellationToken = default);
}
