/*
 * MediatR request that updates one highside configuration, found by its id, with a partial set of
 * new storage values.
 */
using MediatR;
using Jalridex.Mddso.Api.Dtos.Settings.Highside;

namespace Jalridex.Mddso.Api.Mediator.Highside.UpdateHighsideConfig;

public class UpdateHighsideConfigurationCommand : IRequest<UpdateHighsideConfigurationCommandResponse>
{
    public required string ConfigurationId { get; init; }
    public required UpdateHighsideConfigurationDto Configuration { get; init; }
}
