/*
 * Declares an asynchronous lookup of the CVE id strings for one scan id.
 */
namespace Jalridex.Mddso.Api.MonitoredFiles;

public interface IScanCveReader
{
    Task<IReadOnlyCollection<string>> GetCveIds(string scanId, CancellationToken cancellationToken = default);
}
