/*
 * Extends the scan properties record with a required product address for the all-scans PDF.
 */
using System.Diagnostics.CodeAnalysis;
using Jalridex.Mddso.Api.Dtos.Scan;

namespace Jalridex.Mddso.Api.Dtos.Pdf;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public class AllScansPdfDto : ScanPropertiesDto
{
    public required string ProductAddress { get; init; }
}
