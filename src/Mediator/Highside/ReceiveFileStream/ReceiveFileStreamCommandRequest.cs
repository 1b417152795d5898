/*
 * Describes one incoming file transfer as a MediatR request: file size and chunk counts, storage
 * and repository targets, a reference and the raw body stream, answered with a
 * ReceiveFileStreamCommandResponse.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Highside.ReceiveFileStream;

public record ReceiveFileStreamCommandRequest : IRequest<ReceiveFileStreamCommandResponse>
{
    public required string TransmissionId { get; init; }
    public required string FileName { get; init; }
    public required long FileSizeBytes { get; init; }
    public required long TotalChunks { get; init; }
    public required int ChunkSizeBytes { get; init; }
    public required string StorageName { get; init; }
    public required string RepositoryName { get; init; }
    public required string Reference { get; init; }
    /// <summary>
    /// The only optional member, so it may be null; every other member is required and must be set
    /// when the request is created.
    /// </summary>
    public string? Organization { get; init; }
    public required Stream Body { get; init; }
}
