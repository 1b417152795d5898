/*
 * Carries the Id of the key to change and a GlobalLabelKeyRequest with its new name, description,
 * value type and options.
 */
using MediatR;
using Jalridex.Mddso.Api.Models.Labels;

namespace Jalridex.Mddso.Api.Mediator.GlobalLabelKeys.UpdateGlobalLabelKey;

public class UpdateGlobalLabelKeyCommandRequest : IRequest<UpdateGlobalLabelKeyCommandResponse>
{
    public required string Id { get; init; }
    public required GlobalLabelKeyRequest KeyRequest { get; init; }
}
