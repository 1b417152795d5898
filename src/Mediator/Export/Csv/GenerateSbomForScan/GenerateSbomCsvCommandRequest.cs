using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Export.Csv.GenerateSbomForScan;

/// <summary>
/// Request for a CSV SBOM export of one scan.
/// </summary>
public class GenerateSbomCsvCommandRequest : IRequest<GenerateSbomCsvCommandResponse>
{
    /// <summary>
    /// Id of the scan information.
    /// </summary>
    public required string ScanId { get; init; }
}
