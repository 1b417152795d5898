/*
 * Input for adding, updating or deleting an external logger. The operation and the user are
 * required, while the id, enabled flag, logger type and connection settings are optional and are
 * defaulted or passed on by the handler.
 */
using jalridex.mdss.core.infrastructure;
using Jalridex.Mddso.Api.EventBus.Events.ExternalLoggers;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.ExternalLoggers.Modify;

public class ModifyExternalLoggerCommandRequest : IRequest<ModifyExternalLoggerCommandResponse>
{
    public string? Id { init; get; } = default!;
    
    public required UserInfo UserInfo { init; get; } = default!;
    
    public bool? IsEnabled { init; get; }

    public ExternalLoggerTypeDto? LoggerType { init; get; }

    public ExternalLoggerConnectionSettingsDto? ConnectionSettings { init; get; }
    
    public required ExternalLoggerOperationType OperationType { init; get; }
}
