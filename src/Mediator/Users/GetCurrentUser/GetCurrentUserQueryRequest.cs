using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Users.GetCurrentUser;

/// <summary>
/// Required: every initializer must set the token, or compilation fails.
/// </summary>
public record GetCurrentUserQueryRequest : IRequest<GetCurrentUserQueryResponse>
{
    /// <summary>
    /// The access Token.
    /// </summary>
    /// <example>
    /// OAUTH2 Access Token
    /// </example>
    public required string AccessToken { get; init; }
}
