/*
 * Carries scan schedules as one serializable record.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.ScanSchedules;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record GetScanSchedulesDto
{
    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    public List<ScanScheduleDto> ScanSchedules { get; set; } = [];
}
