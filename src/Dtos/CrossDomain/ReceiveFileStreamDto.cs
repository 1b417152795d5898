/*
 * Binds the metadata of an incoming chunked file stream from HTTP request headers through
 * FromHeader, with one header per property. Nothing in this type checks that the file size, chunk
 * count and chunk size agree with each other.
 */
using Microsoft.AspNetCore.Mvc;

namespace Jalridex.Mddso.Api.Dtos.CrossDomain
{
    public sealed class ReceiveFileStreamDto
    {
        [FromHeader(Name = "X-Transmission-Id")]
        public required string TransmissionId { get; init; }

        [FromHeader(Name = "X-File-Name")]
        public required string FileName { get; init; }

        [FromHeader(Name = "X-File-Size-Bytes")]
        public required long FileSizeBytes { get; init; }

        [FromHeader(Name = "X-Total-Chunks")]
        public required long TotalChunks { get; init; }

        [FromHeader(Name = "X-Chunk-Size-Bytes")]
        public required int ChunkSizeBytes { get; init; }
        
        /// <summary>
        /// The header is X-Service-Name, but it binds to StorageName, so the header name does not
        /// match the property name.
        /// </summary>
        [FromHeader(Name = "X-Service-Name")]
        public required string StorageName { get; init; }

        [FromHeader(Name = "X-Repository-Name")]
        public required string RepositoryName { get; init; }

        [FromHeader(Name = "X-Reference")]
        public required string Reference { get; init; }

        /// <summary>
        /// This is the only optional header, and it is null when X-Organization is absent.
        /// </summary>
        [FromHeader(Name = "X-Organization")]
        public string? Organization { get; init; }

    }
}
