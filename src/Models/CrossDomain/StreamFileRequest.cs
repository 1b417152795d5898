/*
 * Holds everything one chunked file transmission needs: the target address and API key, a
 * transmission id, the file name and size, the chunk count and chunk size, the content itself, and
 * kind-specific details from a StreamFileAdditionalInfo subtype.
 */
using System.Net.Http;

namespace Jalridex.Mddso.Api.Models.CrossDomain;

public sealed record StreamFileRequest
{
    public required string BaseAddress { get; init; }

    public required string ApiKey { get; init; }

    public required string TransmissionId { get; init; }

    public required string FileName { get; init; }

    public required long FileSizeBytes { get; init; }

    public required long TotalChunks { get; init; }

    public required int ChunkSizeBytes { get; init; }

    public required HttpContent FileContent { get; init; }

    public required StreamFileAdditionalInfo AdditionalInfo { get; init; }
}
