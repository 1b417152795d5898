/*
 * Turns an incoming webhook request into an event-triggered scan request. It decodes the route
 * parameter into user, workflow and service ids, rejects an empty body, and loads the user,
 * rejecting one that is missing or has the NotAssigned role. It then builds the request from the
 * body and the flattened headers. Each rejection is returned as an error message on the result
 * rather than thrown; only an unexpected exception sets IsInternalError.
 */
using jalridex.mdss.eventbus.common;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Jalridex.Mddso.Api.Dtos.Scan;
using Jalridex.Mddso.Api.Factories.Interfaces.UserQueries;
using Jalridex.Mddso.Api.Mediator.Scans.EventScan;
using Jalridex.Mddso.Api.Models;

namespace Jalridex.Mddso.Api.Helpers.Webhook;

public class WebhookHelper : IWebhookHelper
{
    private readonly IUserQueryFactory _userQueryFactory;
    private readonly ILogger<WebhookHelper> _logger;

    public WebhookHelper(IUserQueryFactory userQueryFactory, ILogger<WebhookHelper> logger)
    {
        _userQueryFactory = userQueryFactory;
        _logger = logger;
    }

    public async Task<WebhookScanResult> PrepareMediatorScanRequest(
        string routeParameter,
        string postBody,
        CancellationToken cancellationToken,
        IHeaderDictionary? headers = null,
        IQueryCollection? query = null)
    {
        WebhookScanResult result = new();

        // Create returns null when the route parameter cannot be decoded, and that case is logged
        // before returning.
        EventBasedScanRouteParameter? routeParameterDecoded = EventBasedScanRouteParameter.Create(routeParameter);
        if (routeParameterDecoded is null)
        {
            result.ErrorMessage = $"Invalid routeParameter provided: \"{routeParameter}\"";
            _logger.LogWarning("{Msg}", result.ErrorMessage);
            return result;
        }

        // A blank or whitespace-only body is rejected without logging and before any user lookup.
        if (string.IsNullOrWhiteSpace(postBody))
        {
            result.ErrorMessage = "Request body cannot be empty.";
            return result;
        }

        try
        {
            // Validate user exists and has valid role
            var user = await _userQueryFactory.CreateGetUserQuery()
                .GetUserById(routeParameterDecoded.UserId, cancellationToken);

            // UserInfo is set before the role check, so a rejected result still carries the user
            // that was found, or null.
            result.UserInfo = user;

            if (user == null || user.Role == jalridex.mdss.core.infrastructure.UserRole.NotAssigned)
            {
                result.ErrorMessage = "Can't find matching user for the provided user id, user might have been deleted !";
                _logger.LogError("User ID: {UserID} invalid ! Can't find valid user !", routeParameterDecoded.UserId);
                return result;
            }

            result.ScanRequest = new EventTriggeredScanRequest
            {
                WorkflowId = routeParameterDecoded.WorkflowId,
                ServiceId = routeParameterDecoded.ServiceId,
                HttpPostBody = postBody,
                HttpPostHeader = headers is null ? "" : string.Join("\r\n", headers.Select(h => $"{h.Key}: {h.Value}")),
                UserInfo = new UserInfo
                {
                    UserId = user.Id,
                    UserName = user.UserName,
                }
            };
            result.Success = true;
            return result;

        }
        catch (IOException ex)
        {
            // An IOException is reported as a plain error, not an internal one, so IsInternalError
            // stays unset on this path.
            _logger.LogError(ex, "Failed to read request body for routeParameter: \"{RouteParameter}\"", routeParameter);
            result.ErrorMessage = "Failed to read request body.";
            return result;
        }
        catch (Exception ex)
        {
            // Any other exception is reported as an internal error with a generic message, while
            // the details go only to the log.
            _logger.LogError(ex, "Unexpected error while processing scan event with routeParameter: \"{RouteParameter}\"", routeParameter);
            result.IsInternalError = true;
            result.ErrorMessage = "Internal server error occurred.";
            return result;
        }
    }
}
