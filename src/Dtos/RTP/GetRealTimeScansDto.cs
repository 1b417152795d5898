/*
 * Wraps the storage list sent back when real-time scans are requested, one RealTimeStorageDto per
 * storage.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.RTP
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
    public class GetRealTimeScansDto
    {
        public required IEnumerable<RealTimeStorageDto> Storages { get; init; }
    }
}
