using Microsoft.AspNetCore.Http;
using Jalridex.Mddso.Api.Models;

namespace Jalridex.Mddso.Api.Helpers.Webhook;

/// <summary>
/// Interface for providing helper methods related to webhook operations.
/// </summary>
public interface IWebhookHelper
{
    /// <summary>
    /// Turns a webhook route parameter and raw POST body into a scan request. Headers and query are
    /// optional and come after the cancellation token.
    /// </summary>
    public Task<WebhookScanResult> PrepareMediatorScanRequest(string routeParameter, string postBody, CancellationToken cancellationToken, IHeaderDictionary? headers = null, IQueryCollection? query = null);
}
