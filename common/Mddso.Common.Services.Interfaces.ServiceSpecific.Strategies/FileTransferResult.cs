using mddso.common.grpc;
using FileInfo = mddso.common.grpc.FileInfo;

namespace Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;

/// <summary>
/// A file ready to be served over InternalFileTransfer: its description, its content and what to do once it was sent.
/// </summary>
public sealed class FileTransferResult(FileInfo fileInfo, Stream content, Func<Task> cleanup)
{
    public FileInfo FileInfo { get; } = fileInfo;
    public Stream Content { get; } = content;
    public Func<Task> Cleanup { get; } = cleanup;
}
