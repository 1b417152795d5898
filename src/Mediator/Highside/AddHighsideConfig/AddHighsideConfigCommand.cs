// ReSharper disable InconsistentNaming

using System.ComponentModel.DataAnnotations;
using Mddso.Common.Services.Interfaces;
using Jalridex.Mddso.Api.Dtos.Settings.Highside;
using HandlerResponse = Jalridex.Mddso.Api.Mediator.HandlerResponse;

namespace Jalridex.Mddso.Api.Mediator.Highside.AddHighsideConfig;

/// <summary>
/// Request carrying the DTO for a new highside configuration, answered with the response type
/// declared below.
/// </summary>
public class AddHighsideConfigurationCommand : IRequest<AddHighsideConfigurationCommandResponse>
{
    public required CreateHighsideConfigurationDto Configuration { get; init; }
}

public class AddHighsideConfigurationCommandResponse : HandlerResponse
{
    /// <summary>
    /// Nullable, so callers must handle the id being unset in the response.
    /// </summary>
    public string? ConfigurationId { get; init; }
}
