/*
 * Holds one request to turn on real-time scanning for a batch of repositories, each given by id
 * and name through the nested type.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.RTP
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
    public class EnableRealTimeScanningBatchedDto
    {
        /// <summary>
        /// Every repository in the batch shares the single Connection and WorkflowId below.
        /// </summary>
        public required IEnumerable<RtpRepositoryDto> Repositories { get; init; }
        public required string Connection { get; init; }
        public required string WorkflowId { get; init; }

        [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
        public class RtpRepositoryDto
        {
            public required string RepositoryId { get; init; }
            public required string RepositoryName { get; init; }
        }
    }
}
