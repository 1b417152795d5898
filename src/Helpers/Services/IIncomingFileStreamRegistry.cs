/*
 * Holds incoming file streams keyed by transmission id: Register adds a pipe reader with file
 * info, and Grab looks the entry up by that id.
 */
using System.IO.Pipelines;
using mddso.common.grpc;

namespace Jalridex.Mddso.Api.Helpers.Services;

public interface IIncomingFileStreamRegistry
{
    IncomingFileStreamHandle Register(
        string transmissionId,
        PipeReader pipeReader,
        mddso.common.grpc.FileInfo fileInfo);

    IncomingFileStreamEntry Grab(string transmissionId);
}
