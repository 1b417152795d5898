/*
 * Decodes a Base64 query value into UTF-8 text shaped as workflow/service/user and holds the three
 * ids. Create returns null instead of throwing when the value is empty, is not valid Base64, or
 * lacks three non-empty segments.
 */
using System.Text;

namespace Jalridex.Mddso.Api.Dtos.Scan;

public class EventBasedScanRouteParameter
{
    public const char SplitCharacter = '/';
    public EventBasedScanRouteParameter(string workflowId, string serviceId, string userId)
    {
        WorkflowId = workflowId;
        ServiceId = serviceId;
        UserId = userId;
    }
   
    public string WorkflowId { get; init; }
    public string ServiceId { get; init; }
    public string UserId { get; init; }

    public static EventBasedScanRouteParameter? Create(string queryParameter)
    {
        if (string.IsNullOrEmpty(queryParameter))
        {
            return null;
        }

        string parameter;
        try
        {
            parameter = Encoding.UTF8.GetString(Convert.FromBase64String(queryParameter));
        }
        catch (FormatException)
        {
            return null;
        }

        // extract ids from mdss
        var index = parameter.IndexOf(SplitCharacter);
        // A missing slash, or one at the very end, leaves no text for the later ids.
        if (index < 0 || index == parameter.Length - 1)
        {
            return null;
        }
        var workflowId = parameter[..index];
        var remain = parameter[(index + 1)..];

        index = remain.IndexOf(SplitCharacter);
        if (index < 0 || index == remain.Length - 1)
        {
            return null;
        }
        var serviceId = remain[..index];
        // Only the first two slashes split the text, so "wf/svc/a/b" yields the user id "a/b".
        var userId = remain[(index + 1)..];
        
        // The trailing segments are already non-empty here. This check catches empty leading parts
        // such as "/svc/user" or "wf//user".
        if (!string.IsNullOrEmpty(userId) && 
            !string.IsNullOrEmpty(serviceId) && 
            !string.IsNullOrEmpty(workflowId))
        {
            return new EventBasedScanRouteParameter(workflowId, serviceId, userId);
        }

        return null;
    }
}
