/*
 * Starts an async download of a repository reference from storage, tagged with a transmission id,
 * and returns the stream.
 */
using Mddso.Common.Grpc.Client;

namespace Jalridex.Mddso.Api.Helpers.Services;

public interface ILowsideFileDownloadService
{
    Task<InternalFileDownloadStream> StartDownloadAsync(string storageId,
        string repositoryId,
        string reference,
        string organization,
        string transmissionId,
        CancellationToken cancellationToken = default);
}
