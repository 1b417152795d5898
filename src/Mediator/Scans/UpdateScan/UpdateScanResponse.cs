/*
 * Carries the outcome of a scan update as a success flag plus an optional error message, built
 * through two factory methods.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Scans.UpdateScan;

public class UpdateScanResponse
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    
    public static UpdateScanResponse Successful() => new UpdateScanResponse { Success = true };
    
    public static UpdateScanResponse Error(string errorMessage) => 
        new UpdateScanResponse { Success = false, ErrorMessage = errorMessage };
}
