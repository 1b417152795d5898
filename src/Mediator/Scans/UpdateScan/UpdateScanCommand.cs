using MediatR;
using Mddso.Common.Data.Projections;

namespace Jalridex.Mddso.Api.Mediator.Scans.UpdateScan;

/// <summary>
/// Command to update scan data
/// </summary>
public class UpdateScanCommand : IRequest<UpdateScanResponse>
{
    /// <summary>
    /// The ID of the scan to update
    /// </summary>
    public required string ScanId { get; init; }
    
    /// <summary>
    /// The additional properties to update for the scan
    /// </summary>
    public AdditionalProperties? AdditionalProperties { get; set; }
}
