using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Entities;
using Mddso.Common.Services.Interfaces;
using Jalridex.Mddso.Api.Constants;
using Jalridex.Mddso.Api.Dtos.Settings.Lowside;
using Jalridex.Mddso.Api.Helpers;

namespace Jalridex.Mddso.Api.Mediator.Lowside.AddLowsideConfig;

using MediatR;

/// <summary>
/// Command to create a new Lowside configurations.
/// </summary>
public class AddLowsideConfigurationCommandRequest : IRequest<AddLowsideConfigurationCommandResponse>
{
    /// <summary>
    /// Gets the lowside configuration to create.
    /// </summary>
    public required CreateLowsideConfigurationDto Configuration { get; init; }
}

/// <summary>
/// Response to the <see cref="AddLowsideConfigurationCommandRequest"/> command.
/// </summary>
public class AddLowsideConfigurationCommandResponse : HandlerResponse
{
    /// <summary>
    /// Gets the ID of the created lowside configuration.
    /// </summary>
    public string? ConfigurationId { get; init; }
}
