/*
 * Reports a scan's state as text, with its upload and scan progress as integers.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Scan;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public class ScanStatus
{
    public required string ScanningState { get; init; }
    public required int UploadProgress { get; init; }
    public required int ScanProgress { get; init; }
}
