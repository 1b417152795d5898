/*
 * Fetches engine status for a scan instance, given its URL and API key.
 */
namespace Jalridex.Mddso.Api.Helpers.CoreEngines;

public interface IMdCoreEnginesStatusClient
{
   public Task<MdCoreEnginesStatusResult> Get(string scanInstanceUrl, string apiKey, CancellationToken cancellationToken = default);
}
