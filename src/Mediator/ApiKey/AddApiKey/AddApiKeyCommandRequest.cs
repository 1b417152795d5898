/*
 * MediatR request carrying a user id and a raw API key, both nullable, answered by
 * AddApiKeyCommandResponse.
 */
using MediatR;
using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Mediator.ApiKey.AddApiKey;

public class AddApiKeyCommandRequest : IRequest<AddApiKeyCommandResponse>
{
    public string? UserId { get; init; }
    public string? ApiKey { get; init; }
}
