/*
 * Adds the created service's details, set only on success, to the common handler result.
 */
using Jalridex.Mddso.Api.Dtos.Service;

namespace Jalridex.Mddso.Api.Mediator.Service.AddService;

public class AddServiceCommandResponse : HandlerResponse
{
    public AddServiceResponseDto? ServiceInformation { get; init; }
}
