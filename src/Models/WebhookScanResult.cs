/*
 * Outcome of handling a webhook-triggered scan: a success flag, an optional error message, an
 * internal-error marker, the scan request and assembly-internal user information.
 */
using System.Diagnostics.CodeAnalysis;
using Jalridex.Mddso.Api.Mediator.Scans.EventScan;

namespace Jalridex.Mddso.Api.Models;

[ExcludeFromCodeCoverage(Justification = $"We do not have unit tests for Dtos")]
public class WebhookScanResult
{
    public bool Success { get; set; }
    
    public string? ErrorMessage { get; set; }
    
    public bool IsInternalError { get; set; }
    
    public EventTriggeredScanRequest? ScanRequest { get; set; }

    internal global::Mddso.Common.Data.Composites.UserComposite? UserInfo { get; set; }
}
