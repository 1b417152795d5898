/*
 * Wraps user registration parameters as a MediatR request answered with a
 * RegisterUserCommandResponse.
 */
using MediatR;
using Jalridex.Mddso.Api.Dtos.Users;

namespace Jalridex.Mddso.Api.Mediator.Users.RegisterUser;

public record RegisterUserCommandRequest : IRequest<RegisterUserCommandResponse>
{
    /// <summary>
    /// Required, so every object initializer must set it.
    /// </summary>
    public required RegisterUserParameters RegisterUserParameters { get; init; }
}
