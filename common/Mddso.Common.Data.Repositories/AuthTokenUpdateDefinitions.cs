namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Ready-made token updates for <see cref="IAuthTokenRepository.UpdateToken"/>.
/// </summary>
public static class AuthTokenUpdateDefinitions
{
    /// <summary>
    /// Sets the expiry time.
    /// </summary>
    public static AuthTokenUpdateDefinition ExpirationTime(DateTime expires) =>
        new(token => token.Expires = expires);
}
