using Jalridex.Mddso.Api.Dtos.Users;

namespace Jalridex.Mddso.Api.Mediator.Users.RegisterUser;

/// <summary>
/// UserDto is set on both success and failure results.
/// </summary>
[Serializable]
public class RegisterUserCommandResponse : HandlerResponse
{
    /// <summary>
    /// Gets the registered user
    /// </summary>
    public UserDto UserDto { get; init; }
}
