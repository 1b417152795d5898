using mddso.common.grpc;
using FileInfo = mddso.common.grpc.FileInfo;

namespace Mddso.Common.Grpc.Client;

/// <summary>
/// A started download: the file's description and its chunks, read as they arrive.
/// </summary>
public sealed class InternalFileDownloadStream(FileInfo fileInfo, IAsyncEnumerable<DownloadChunk> chunks)
{
    public FileInfo FileInfo { get; } = fileInfo;
    public IAsyncEnumerable<DownloadChunk> Chunks { get; } = chunks;
}
