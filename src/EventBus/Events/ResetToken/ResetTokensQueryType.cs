/*
 * Names the lookup for reset-token queries; secure-token lookup is the only one.
 */
namespace Jalridex.Mddso.Api.EventBus.Events.ResetToken;

internal enum ResetTokensQueryType
{
    BySecureToken = 0
}
