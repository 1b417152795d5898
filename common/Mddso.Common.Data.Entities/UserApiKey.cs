namespace Mddso.Common.Data.Entities;

/// <summary>
/// An API key kept by user management (table <c>user_api_keys</c>). Value holds the key as the
/// gateway sends it (already encrypted); Type and Scope hold the names of the key's kind and reach.
/// </summary>
public class UserApiKey
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public string Value { get; set; } = string.Empty;

    public string? Type { get; set; }

    public string? Scope { get; set; }

    public string? UserId { get; set; }

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Expiry time (UTC); null when the key does not expire.
    /// </summary>
    public DateTime? Expiration { get; set; }
}
