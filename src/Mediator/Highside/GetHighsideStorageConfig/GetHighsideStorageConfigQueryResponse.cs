/*
 * Response that adds the highside configuration DTOs to the shared handler result fields.
 */
using System.Collections.Generic;
using Jalridex.Mddso.Api.Dtos.Settings.Highside;

namespace Jalridex.Mddso.Api.Mediator.Highside.GetHighsideStorageConfig;

public class GetHighsideStorageConfigQueryResponse : HandlerResponse
{
    public IEnumerable<HighsideConfigurationDto> Configurations { get; init; } = [];    
}
