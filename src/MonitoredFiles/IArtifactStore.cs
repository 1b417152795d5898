/*
 * Declares storage for monitored-file content: Put stores a stream and returns a string, while
 * Get, Delete and Exists each take a storage reference.
 */
namespace Jalridex.Mddso.Api.MonitoredFiles;

public interface IArtifactStore
{
    Task<string> Put(Stream content, string monitoredFileId, string originalFileName, CancellationToken cancellationToken = default);

    Task<Stream> Get(string storageRef, CancellationToken cancellationToken = default);

    Task Delete(string storageRef, CancellationToken cancellationToken = default);

    bool Exists(string storageRef);
}
