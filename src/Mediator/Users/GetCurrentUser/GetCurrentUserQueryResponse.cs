/*
 * Current-user result that adds the resolved profile to the shared handler fields; UserDto stays
 * null on error responses.
 */
using Jalridex.Mddso.Api.Dtos.Users;

namespace Jalridex.Mddso.Api.Mediator.Users.GetCurrentUser;

public class GetCurrentUserQueryResponse : HandlerResponse
{
    public UserDto UserDto { get; init; }
}
