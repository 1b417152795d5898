/*
 * Names the criterion a refresh-token delete query matches on, each with a fixed integer value.
 */
namespace Jalridex.Mddso.Api.EventBus.Events.RefreshToken;

internal enum DeleteRefreshTokenQueryType
{
    ById = 0,
    ByUserId = 1,
    ByExpiredTokens = 2,
    ByTokenString = 3
}
