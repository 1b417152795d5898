/*
 * Result of an event-triggered scan, derived from HandlerResponse. Success sets
 * OperationSuccessful to true with no message. Failure sets it to false and stores the given error
 * message.
 */
namespace Jalridex.Mddso.Api.Mediator.Scans.EventScan;

[Serializable]
public class EventTriggeredScanResponse : HandlerResponse
{
    public required bool OperationSuccessful { get; init; }
    public string? ErrorMessage { get; init; }

    public static EventTriggeredScanResponse Success()
    {
        return new EventTriggeredScanResponse
        {
            OperationSuccessful = true
        };
    }
    
    public static EventTriggeredScanResponse Failure(string errorMessage)
    {
        return new EventTriggeredScanResponse
        {
            OperationSuccessful = false,
            ErrorMessage = errorMessage
        };
    }
}
