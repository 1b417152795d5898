/*
 * Serializable create-user result that extends the shared handler response with a required UserDto
 * and flat identity fields, whose default! initializers silence nullable warnings.
 */
using System;
using Jalridex.Mddso.Api.Dtos.Users;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Mediator.Users.CreateUser;

[Serializable]
public class CreateUserCommandResponse : HandlerResponse
{
    public required UserDto UserDto { get; init; }

    public string Id { get; init; } = default!;

    public string Username { get; init; } = default!;

    public string FullName { get; init; } = default!;

    public string Email { get; init; } = default!;

    public UserRole? Role { get; init; } = default!;
}
