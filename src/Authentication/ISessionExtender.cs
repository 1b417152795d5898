/*
 * Extends a session from a refresh token, with optional cancellation.
 */
using Mddso.Common.Data.Entities;

namespace Jalridex.Mddso.Api.Authentication;

public interface ISessionExtender
{
    Task Extend(AuthToken refreshToken, CancellationToken cancellationToken = default);
}
