using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Data.Entities;

/// <summary>
/// A token issued to a user (table <c>auth_tokens</c>), e.g. a refresh token.
/// </summary>
public class AuthToken
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public string UserId { get; set; } = string.Empty;

    public AuthTokenType TokenType { get; set; }

    public string TokenString { get; set; } = string.Empty;

    /// <summary>
    /// Expiry time (UTC).
    /// </summary>
    public DateTime Expires { get; set; }
}
