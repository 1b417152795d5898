/*
 * Result of an enable request, naming the repository and, when known, the scan id.
 */
namespace Jalridex.Mddso.Api.Mediator.RTP.Enable;

public class EnableRealTimeScanningResponse : HandlerResponse
{
    public required string RepositoryName { get; init; }

    public required string RepositoryId { get; init; }

    public string? ScanId { get; init; }
}
