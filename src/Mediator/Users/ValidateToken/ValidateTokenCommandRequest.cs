/*
 * Mediator request that carries the access token whose claims the token-validation handler checks.
 */
using System.ComponentModel.DataAnnotations;
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Users.ValidateToken;

public class ValidateTokenCommandRequest : IRequest<ValidateTokenCommandResponse>
{
    [Required] public required string AccessToken { get; init; }
}
