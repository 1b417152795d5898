/*
 * Builds the fixed-size binary header that precedes each streamed chunk: its index, byte offset
 * and a SHA-256 hash of the chunk payload.
 */
using System;
using System.Security.Cryptography;

namespace Jalridex.Mddso.Api.Helpers;

public readonly struct ChunkHeader
{
    private const int ChecksumLength = 32;
    /// <summary>
    /// Int index (4) plus long offset (8) plus hash (32) gives 44 bytes.
    /// </summary>
    public const int HeaderSize = 4 + 8 + ChecksumLength;

    private readonly int index;
    private readonly long offset;
    private readonly byte[] checksum;

    public ChunkHeader(ChunkData chunk)
    {
        this.index = chunk.Index;
        this.offset = chunk.Offset;
        this.checksum = SHA256.HashData(chunk.Data.Span);
    }

    public byte[] ToBytes()
    {
        var headerBytes = new byte[HeaderSize];
        var span = headerBytes.AsSpan();

        // BitConverter uses the machine's byte order, so the reader must decode with the same
        // endianness.
        BitConverter.TryWriteBytes(span[..4], index);
        BitConverter.TryWriteBytes(span[4..12], offset);

        if (checksum.Length == ChecksumLength)
        {
            checksum.AsSpan().CopyTo(span[12..]);
        }
        else
        {
            throw new InvalidOperationException($"Checksum must be provided and have a length equal to {ChecksumLength} bytes.");
        }

        return headerBytes;
    }
}
