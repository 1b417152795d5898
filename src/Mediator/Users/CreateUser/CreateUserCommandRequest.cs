/*
 * Mediator request carrying the new user's parameters and the acting user's id, both required at
 * initialization.
 */
using MediatR;
using Jalridex.Mddso.Api.Dtos.Users;

namespace Jalridex.Mddso.Api.Mediator.Users.CreateUser;

public class CreateUserCommandRequest : IRequest<CreateUserCommandResponse>
{
    public required CreateUserParameters CreateUserParameters { get; init; }

    public required string CurrentUserId { get; init; }
}
