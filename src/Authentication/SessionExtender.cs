using System;
using System.Threading;
using System.Threading.Tasks;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Repositories;
using Jalridex.Mddso.Api.Models;

namespace Jalridex.Mddso.Api.Authentication;

/// <summary>
/// Moves a refresh token's expiry to one hour from now and pushes the token's expiry onto the
/// user's cached entries.
/// </summary>
internal sealed class SessionExtender : ISessionExtender
{
    private readonly IAuthTokenRepository _tokenRepository;
    private readonly ICacheRepository _cacheRepository;

    public SessionExtender(IAuthTokenRepository tokenRepository, ICacheRepository cacheRepository)
    {
        _tokenRepository = tokenRepository;
        _cacheRepository = cacheRepository;
    }

    public async Task Extend(AuthToken refreshToken, CancellationToken cancellationToken = default)
    {
        // Skips both writes when the stored expiry is already within a minute of the new target,
        // so frequent requests do not rewrite the token each time.
        if(ShouldThrottleDbWrites(refreshToken))
        {
            return;
        }

        await _tokenRepository.UpdateToken(refreshToken.Id, AuthTokenUpdateDefinitions.ExpirationTime(DateTime.UtcNow.AddHours(1)), cancellationToken);
        // Passes refreshToken.Expires as held in memory, which is the expiry before the update on
        // the line above.
        await _cacheRepository.UpdateCacheEntriesExpirationOptions(refreshToken.UserId, refreshToken.Expires, cancellationToken);
    }

    private static bool ShouldThrottleDbWrites(AuthToken authToken)
    {
        // Duration makes the gap absolute: with a target of 12:00, an expiry of 11:59:30 or
        // 12:00:30 gives 0.5 minutes and throttles.
        return authToken.Expires.Subtract(DateTime.UtcNow.AddHours(1)).Duration().TotalMinutes < 1;
    }
}
