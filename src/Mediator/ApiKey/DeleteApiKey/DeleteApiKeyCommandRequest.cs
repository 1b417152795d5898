/*
 * MediatR request to delete one API key, identified by its required Id.
 */
using MediatR;
using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Mediator.ApiKey.DeleteApiKey;

public class DeleteApiKeyCommandRequest: IRequest<DeleteApiKeyCommandResponse>
{
    public required string Id { get; init; }
}
