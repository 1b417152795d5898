/*
 * User-listing result that wraps a required EnumerateUsersDto alongside the shared handler result
 * fields.
 */
using Jalridex.Mddso.Api.Dtos.Users;

namespace Jalridex.Mddso.Api.Mediator.Users.GetUsers;

public class GetUsersQueryResponse : HandlerResponse
{
    public required EnumerateUsersDto EnumerateUsersDto { get; init; }
}
