using MediatR;
using Jalridex.Pritenex.Api.Dtos.Users;
using Jalridex.Pritenex.Common;

namespace Jalridex.Pritenex.Api.Mediator.Users.UpdateUser;

[UsedImplicitly]
public record UpdateUserCommandRequest : IRequest<UpdateUserCommandResponse>
{
    /// <summary>
    /// Required, so the compiler rejects any initializer omitting either property.
    /// </summary>
    public required string CurrentUserId { get; init; }
    public required UpdateUserParameters UpdateUserParameters { get; init; }
}
