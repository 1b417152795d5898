/*
 * Names the global label key to delete by its Id string.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.GlobalLabelKeys.DeleteGlobalLabelKey;

public class DeleteGlobalLabelKeyCommandRequest : IRequest<DeleteGlobalLabelKeyCommandResponse>
{
    public required string Id { get; init; }
}
