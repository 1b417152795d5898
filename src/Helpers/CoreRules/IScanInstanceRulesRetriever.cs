/*
 * Fetches rules for a scan instance; here the API key comes before the URL.
 */
namespace Jalridex.Mddso.Api.Helpers.CoreRules;

public interface IScanInstanceRulesRetriever
{
    public Task<ScanInstanceRulesResult> Get(string apiKey, string scanInstanceUrl, CancellationToken cancellationToken = default);
}
