/*
 * Holds one chunk's position, byte offset and payload for streaming.
 */
using System;

namespace Jalridex.Mddso.Api.Helpers;

public readonly struct ChunkData
{
    public required int Index { get; init; }

    public required long Offset { get; init; }

    public required ReadOnlyMemory<byte> Data { get; init; }
}
