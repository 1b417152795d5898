/*
 * Streams chunks read from a channel as an HTTP body, framing each non-empty chunk as a fixed-size
 * ChunkHeader followed by its raw bytes.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Jalridex.Mddso.Api.Helpers
{
    public class GrpcStreamContent : HttpContent
    {
        private ChannelReader<ChunkData> channelReader;
        private CancellationToken cancellationToken;

        public GrpcStreamContent(ChannelReader<ChunkData> channelReader, CancellationToken cancellationToken)
        {
            this.channelReader = channelReader;
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Runs until the channel's writer completes or the token stored at construction is
        /// cancelled; zero-length chunks are skipped and never produce a header.
        /// </summary>
        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            await foreach (var chunk in channelReader.ReadAllAsync(this.cancellationToken))
            {
                if (chunk.Data.Length > 0)
                {
                    var chunkHeader = new ChunkHeader(chunk);
                    await stream.WriteAsync(chunkHeader.ToBytes(), this.cancellationToken);
                    await stream.WriteAsync(chunk.Data, this.cancellationToken);
                }
            }
        }

        /// <summary>
        /// Returning false tells HttpClient the length is unknown, so the body is sent without a
        /// Content-Length header.
        /// </summary>
        protected override bool TryComputeLength(out long length)
        {
            length = 0;
            return false;
        }
    }
}
