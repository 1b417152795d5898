using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Tokens issued to users.
/// </summary>
public interface IAuthTokenRepository
{
    Task<bool> AddToken(AuthToken token, CancellationToken cancellationToken = default);

    Task<AuthToken?> GetTokenByTokenString(string tokenString, CancellationToken cancellationToken = default);

    /// <summary>
    /// The user's token that expires last, or null.
    /// </summary>
    Task<AuthToken?> GetTokenByUserId(string userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Applies the update to the stored token; false when it does not exist.
    /// </summary>
    Task<bool> UpdateToken(string id, AuthTokenUpdateDefinition update, CancellationToken cancellationToken = default);

    /// <summary>
    /// False when no token has this Id.
    /// </summary>
    Task<bool> DeleteToken(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes every token of the user and returns how many were removed.
    /// </summary>
    Task<int> DeleteAllByUserId(string userId, CancellationToken cancellationToken = default);
}
