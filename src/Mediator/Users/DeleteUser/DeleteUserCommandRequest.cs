using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Users.DeleteUser;

/// <summary>
/// ToDeleteUserId has a setter, so unlike CurrentUserId it can be reassigned after construction.
/// </summary>
[Serializable]
public record DeleteUserCommandRequest : IRequest<DeleteUserCommandResponse>
{
    /// <summary>
    /// The user id to delete.
    /// </summary>
    /// <example>
    /// random-string
    /// </example>
    public required string ToDeleteUserId { get; set; }

    /// <summary>
    /// The user id of the current user.
    /// </summary>
    /// <example>
    /// random-string
    /// </example>
    public required string CurrentUserId { get; init; }

}
