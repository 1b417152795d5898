/*
 * Names the lookup used when querying refresh tokens, each with a fixed integer value.
 */
namespace Jalridex.Mddso.Api.EventBus.Events.RefreshToken;

internal enum RefreshTokensQueryType
{
    ByTokenString = 0,
    AllExpiredByUserId = 1
}
