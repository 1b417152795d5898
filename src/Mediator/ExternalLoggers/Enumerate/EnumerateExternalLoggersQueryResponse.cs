/*
 * Response of the external logger listing: Entries is empty on failure and a deferred sequence on
 * success.
 */
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Mediator.ExternalLoggers.Enumerate;

public sealed class EnumerateExternalLoggersQueryResponse : HandlerResponse
{
    public required IEnumerable<ExternalLoggerConfigDto> Entries { get; init; }
}
