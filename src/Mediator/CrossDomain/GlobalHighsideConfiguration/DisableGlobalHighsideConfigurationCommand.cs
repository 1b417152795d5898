/*
 * Declares a MediatR request with no properties, whose reply type is a HandlerResponse subclass
 * adding no members of its own.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Services.Interfaces;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.GlobalHighsideConfiguration;

public class DisableGlobalHighsideConfigurationCommand : IRequest<DisableGlobalHighsideConfigurationCommandResponse>
{
}

public class DisableGlobalHighsideConfigurationCommandResponse : HandlerResponse
{
}
