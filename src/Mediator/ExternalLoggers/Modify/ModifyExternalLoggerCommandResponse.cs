/*
 * Modification result; ExternalLoggerConfig is filled only when the RPC succeeded.
 */
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Mediator.ExternalLoggers.Modify;

public sealed class ModifyExternalLoggerCommandResponse : HandlerResponse
{
    public ExternalLoggerConfigDto ExternalLoggerConfig { init; get; } = default!;
}
