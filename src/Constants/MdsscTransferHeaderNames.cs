/*
 * HTTP header names that carry one transmission's metadata: its ID, file name, size in bytes,
 * chunk count and chunk size in bytes, plus service, repository, reference and organization
 * context.
 */
namespace Jalridex.Mddso.Api.Constants;

internal static class MdsscTransferHeaderNames
{
    public const string TransmissionId = "X-Transmission-Id";
    public const string FileName = "X-File-Name";
    public const string FileSizeBytes = "X-File-Size-Bytes";
    public const string TotalChunks = "X-Total-Chunks";
    public const string ChunkSizeBytes = "X-Chunk-Size-Bytes";
    public const string ServiceName = "X-Service-Name";
    public const string RepositoryName = "X-Repository-Name";
    public const string Reference = "X-Reference";
    public const string Organization = "X-Organization";
}
