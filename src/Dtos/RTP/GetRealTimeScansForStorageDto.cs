/*
 * Returns the real-time scans of one storage, named by StorageId, together with one summary of
 * file, malware, secret and blocked-file counts.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.RTP
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
    public class GetRealTimeScansForStorageDto
    {
        public required string StorageId { get; init; }
        public required IEnumerable<RealTimeScanDto> RealTimeScans { get; init; }
        public required RealTimeScanInformationDto ScanInformation { get; init; }
    }
}
