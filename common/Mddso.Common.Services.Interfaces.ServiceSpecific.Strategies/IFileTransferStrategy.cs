using mddso.common.grpc;

namespace Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;

/// <summary>
/// Finds the file a download request asks for, on the serving side of InternalFileTransfer.
/// </summary>
public interface IFileTransferStrategy
{
    /// <summary>
    /// Bytes each chunk carries on top of chunkSize (for example a per-chunk header already in the content).
    /// </summary>
    int ExtraBufferSize { get; }

    Task<FileTransferResult> GetFileTransfer(FileDownloadRequest request, int chunkSize, CancellationToken cancellationToken);
}
