/*
 * Collects the rules a scan instance offers, in one of two ways. With an API key it makes a single
 * admin request that returns rules together with their user agents. Without a key it requests
 * file/rules three times in sequence: with no user agent header, then with user_agent mdss, then
 * with mdssc. From each agent-specific list it drops the names the plain request already returned,
 * and it merges the rest by name. Failed statuses and JSON problems inside the helpers yield empty
 * lists, while an HttpRequestException becomes an HttpRequestError result.
 */
using Microsoft.Extensions.Logging;
using jalridex.mdcs.common;
using Jalridex.Mddso.Api.Dtos.MdCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Jalridex.Mddso.Api.Helpers.CoreRules;

public sealed class ScanInstanceRulesRetriever : IScanInstanceRulesRetriever
{
    /// <summary>
    /// Values sent in the user_agent header for the second and third rules requests.
    /// </summary>
    private const string MdssUserAgent = "mdss";
    private const string MdsscUserAgent = "mdssc";

    private const string ApiKeyHeaderName = "apikey";
    private const string UserAgentHeaderName = "user_agent";

    private readonly ILogger<ScanInstanceRulesRetriever> _logger;
    private readonly IHttpClientFactory _httpClientFactory;

    public ScanInstanceRulesRetriever(
        ILogger<ScanInstanceRulesRetriever> logger,
        IHttpClientFactory httpClientFactory)
    {
        _logger = logger;
        _httpClientFactory = httpClientFactory;
    }

    public async Task<ScanInstanceRulesResult> Get(string apiKey, string scanInstanceUrl, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (string.IsNullOrWhiteSpace(scanInstanceUrl))
        {
            _logger.LogError("Scan instance has no URL provided");
            return new ScanInstanceRulesResult { Result = ScanInstanceRulesResult.ResultType.ErrorScanInstanceHasNoUrl, Message = "Scan instance has no URL provided" };
        }

        // Trailing slashes are collapsed to one, so the relative paths below can be appended
        // directly.
        scanInstanceUrl = scanInstanceUrl.TrimEnd('/') + "/";

        try
        {
            if (!string.IsNullOrWhiteSpace(apiKey))
            {
                // The admin response is returned as deserialized, without the per-agent filtering
                // and grouping of the other path.
                var coreRules = await GetMdCoreRulesWithAdminRights((ApiKeyHeaderName, apiKey), scanInstanceUrl + "admin/config/rule?keys=name,user_agents", cancellationToken);
                return new ScanInstanceRulesResult { Result = ScanInstanceRulesResult.ResultType.Success, Rules = coreRules };
            }
            // default is a tuple of two nulls, so GetResponseBody adds no header to this request.
            var coreRulesWithNoUserAgent = await GetMdCoreRules(default, scanInstanceUrl + "file/rules", cancellationToken);
            _logger.LogDebug("GetMdCoreRules returned: {Rules}", JsonSerializer.Serialize(coreRulesWithNoUserAgent));
            var coreRulesWithMdssUserAgent = await GetCoreRulesWithUserAgent(MdssUserAgent, scanInstanceUrl, coreRulesWithNoUserAgent, cancellationToken);
            _logger.LogDebug("GetCoreRulesWithUserAgent (mdss) returned: {Rules}", JsonSerializer.Serialize(coreRulesWithMdssUserAgent));
            var coreRulesWithMdsscUserAgent = await GetCoreRulesWithUserAgent(MdsscUserAgent, scanInstanceUrl, coreRulesWithNoUserAgent, cancellationToken);
            _logger.LogDebug("GetCoreRulesWithUserAgent (mdssc) returned: {Rules}", JsonSerializer.Serialize(coreRulesWithMdsscUserAgent));
            var rules = new List<MdCoreRuleDto>();
            rules.AddRange(coreRulesWithNoUserAgent);
            rules.AddRange(coreRulesWithMdssUserAgent);
            rules.AddRange(coreRulesWithMdsscUserAgent);
            // An unsuccessful status yields an empty list rather than an exception, so this can
            // report Success with fewer rules or none.
            return new ScanInstanceRulesResult { Result = ScanInstanceRulesResult.ResultType.Success, Rules = GroupRulesByName(rules) };
        }
        catch (HttpRequestException httpRequestException)
        {
            var errorString = $"The following exception was thrown during fetching rules: {httpRequestException.Message}";
            _logger.LogError(httpRequestException, "{ErrorMessage}", errorString);
            return new ScanInstanceRulesResult { Result = ScanInstanceRulesResult.ResultType.HttpRequestError, Message = errorString };
        }
    }

    /// <summary>
    /// Fetches file/rules with the given user_agent header and keeps only rules whose names the
    /// plain request did not return. For example, a plain list [A] and an agent response [A, B]
    /// give [B].
    /// </summary>
    private async Task<List<MdCoreRuleDto>> GetCoreRulesWithUserAgent(string userAgent, string scanInstanceUrl, IEnumerable<MdCoreRuleDto> coreRulesWithNoUserAgent,
        CancellationToken cancellationToken)
    {
        var response = (await GetMdCoreRules((UserAgentHeaderName, userAgent), scanInstanceUrl + "file/rules", cancellationToken)).ToList();
        var namesToRemove = coreRulesWithNoUserAgent.Select(r => r.Name).ToHashSet();
        // NOTE: we must remove unnecessary rules because we are not able to get custom_rules for file
        response.RemoveAll(r => namesToRemove.Contains(r.Name));
        _logger.LogDebug("GetCoreRulesWithUserAgent returns: {Response}, and removed: {Names}", JsonSerializer.Serialize(response), string.Join(",", namesToRemove));
        return response;
    }

    private async Task<IEnumerable<MdCoreRuleDto>> GetMdCoreRulesWithAdminRights((string HeaderKey, string HeaderValue) header, string apiUrl, CancellationToken cancellationToken = default)
    {
        var responseMessage = await GetResponseBody(apiUrl, header, cancellationToken);
        // A failed request (null) or a blank body yields an empty sequence instead of an error.
        if (string.IsNullOrWhiteSpace(responseMessage)) return [];

        try
        {
            var coreRules = JsonSerializer.Deserialize<IEnumerable<MdCoreRuleDto>>(responseMessage);
            if (coreRules != null)
            {
                return coreRules;
            }

            _logger.LogError("Failed to deserialize MD Core Rules with userAgents from {ApiUrl}", apiUrl);
            return [];
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Failed to deserialize MD Core Rules with userAgents from {ApiUrl}. Content: {Content}", apiUrl, responseMessage);
            return [];
        }
    }

    private async Task<ICollection<MdCoreRuleDto>> GetMdCoreRules((string HeaderKey, string HeaderValue) header, string apiUrl, CancellationToken cancellationToken = default)
    {
        var responseMessage = await GetResponseBody(apiUrl, header, cancellationToken);
        // Passed to ToMdCoreRules; it is null for the request sent without a header.
        var userAgent = header.HeaderValue;
        if (string.IsNullOrWhiteSpace(responseMessage)) return [];

        try
        {
            var coreRules = JsonSerializer.Deserialize<IEnumerable<MdCoreRuleWithNameDto>>(responseMessage);
            if (coreRules != null)
            {
                return coreRules.ToMdCoreRules(userAgent);
            }

            _logger.LogError("Failed to deserialize MD Core Rules with name from {ApiUrl}", apiUrl);
            return [];
        }
        catch (JsonException ex)
        {
            _logger.LogError(ex, "Failed to deserialize MD Core Rules with name from {ApiUrl}. Content: {Content}", apiUrl, responseMessage);
            return [];
        }
    }

    private async Task<string?> GetResponseBody(string url, (string HeaderKey, string HeaderValue) header, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var requestMessage = new RestRequest(HttpMethod.Get, url);
        // A header is added only when both parts are set, which is how the default tuple sends
        // none.
        if (header.HeaderKey != null && header.HeaderValue != null)
        {
            requestMessage.Headers.Add(header.HeaderKey, header.HeaderValue);
        }

        // A named client is created for each call and disposed when the method ends.
        using var client = _httpClientFactory.CreateClient(jalridex.mdcs.common.HttpClientName.BasicClient);
        using var response = await client.SendAsync(requestMessage, cancellationToken);

        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError("Request to {Url} failed with status code {StatusCode}", url, response.StatusCode);
            // Callers treat null as no rules, so a failed status never throws here.
            return null;
        }

        return await response.Content.ReadAsStringAsync(cancellationToken);
    }

    /// <summary>
    /// Merges entries that share a Name into one DTO whose UserAgents are the distinct union of
    /// theirs. For example, B from mdss and B from mdssc become one B carrying both entries'
    /// agents. The query is deferred, so the DTOs are rebuilt each time the result is enumerated.
    /// </summary>
    private static IEnumerable<MdCoreRuleDto> GroupRulesByName(IEnumerable<MdCoreRuleDto> rules)
    {
        return rules.GroupBy(r => r.Name)
            .Select(g => new MdCoreRuleDto
            {
                Name = g.Key,
                UserAgents = g.SelectMany(x => x.UserAgents).Distinct()
            });
    }
}
