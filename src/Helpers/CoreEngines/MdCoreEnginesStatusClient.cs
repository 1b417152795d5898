/*
 * Fetches the engine status list from a scan instance over HTTP and returns every expected outcome
 * as an MdCoreEnginesStatusResult instead of throwing. The base URL is joined with the
 * stat/engines path, and an apikey header is added when a key is given. The JSON body is read as a
 * list of engine DTOs. A missing URL, a non-success status, an HTTP failure or a JSON parse error
 * each maps to a failure result type and is logged, while cancellation and other exceptions
 * propagate to the caller.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Mddso.Common;
using jalridex.mdcs.common;
using Jalridex.Mddso.Api.Dtos.MdCore;

namespace Jalridex.Mddso.Api.Helpers.CoreEngines;

/// <summary>
/// Calls the target scan instance's stat/engines endpoint.
/// </summary>
public sealed class MdCoreEnginesStatusClient : IMdCoreEnginesStatusClient
{
    private const string ApiKeyHeaderName = "apikey";
    private const string EnginesStatusPath = "stat/engines";

    private readonly ILogger<MdCoreEnginesStatusClient> _logger;
    private readonly IHttpClientProvider _httpClientProvider;

    public MdCoreEnginesStatusClient(ILogger<MdCoreEnginesStatusClient> logger, IHttpClientProvider httpClientProvider)
    {
        _logger = logger;
        _httpClientProvider = httpClientProvider;
    }

    public async Task<MdCoreEnginesStatusResult> Get(string scanInstanceUrl, string apiKey, CancellationToken cancellationToken = default)
    {
        // Checked before any work, so a token that is already cancelled throws
        // OperationCanceledException rather than returning a result.
        cancellationToken.ThrowIfCancellationRequested();

        if (string.IsNullOrWhiteSpace(scanInstanceUrl))
        {
            _logger.LogError("Scan instance has no URL provided");
            return MdCoreEnginesStatusResult.Failure(
                MdCoreEnginesStatusResult.ResultType.ErrorScanInstanceHasNoUrl,
                "Scan instance has no URL provided");
        }

        // All trailing slashes are trimmed before one is added, so both "base" and "base//" become
        // "base/stat/engines".
        var url = scanInstanceUrl.TrimEnd('/') + "/" + EnginesStatusPath;

        try
        {
            using var requestMessage = new RestRequest(HttpMethod.Get, url);
            // Without a key the request carries no apikey header at all, rather than an empty one.
            if (!string.IsNullOrWhiteSpace(apiKey))
            {
                requestMessage.Headers.Add(ApiKeyHeaderName, apiKey);
            }

            // The client from the provider is disposed when this call ends.
            using var client = _httpClientProvider.GetHttpClient();
            using var response = await client.SendAsync(requestMessage, cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                var error = $"GetMdCoreEnginesStatus: request to {url} failed with status code {response.StatusCode}";
                _logger.LogError("{ErrorMessage}", error);
                return MdCoreEnginesStatusResult.Failure(MdCoreEnginesStatusResult.ResultType.HttpRequestError, error);
            }

            var body = await response.Content.ReadAsStringAsync(cancellationToken);

            var engines = JsonSerializer.Deserialize<System.Collections.Generic.List<MdCoreEngineDto>>(body);
            // A body of literal JSON null deserializes to null and is reported as a
            // deserialization failure, with no log entry.
            if (engines == null)
            {
                return MdCoreEnginesStatusResult.Failure(
                    MdCoreEnginesStatusResult.ResultType.DeserializationError,
                    "Failed to deserialize engines/status response from " + url);
            }

            return MdCoreEnginesStatusResult.Success(engines);
        }
        catch (HttpRequestException ex)
        {
            // Transport failures such as refused connections land here and get the same result
            // type as a non-success status.
            var error = "GetMdCoreEnginesStatus: HTTP error calling " + url + ": " + ex.Message;
            _logger.LogError(ex, "{ErrorMessage}", error);
            return MdCoreEnginesStatusResult.Failure(MdCoreEnginesStatusResult.ResultType.HttpRequestError, error);
        }
        catch (JsonException ex)
        {
            var error = "GetMdCoreEnginesStatus: failed to parse response from " + url + ": " + ex.Message;
            _logger.LogError(ex, "{ErrorMessage}", error);
            return MdCoreEnginesStatusResult.Failure(MdCoreEnginesStatusResult.ResultType.DeserializationError, error);
        }
    }
}
