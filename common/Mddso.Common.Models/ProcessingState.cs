namespace Mddso.Common.Models;

/// <summary>
/// Processing state of a scanned file or scan.
/// </summary>
public enum ProcessingState
{
    Pending,
    Processing,
    Success,
    Threat,
    Failure,
    Error,
    Stopped,
    Cancelled,
}
