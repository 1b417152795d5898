/*
 * MediatR request for a user's key. ValidateUser defaults to false, which skips the user check.
 */
using MediatR;
using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Mediator.ApiKey.GetApiKey;

public class GetApiKeyCommandRequest : IRequest<GetApiKeyCommandResponse>
{
    public required string UserId { get; init; }
    public bool ValidateUser { get; init; }
}
