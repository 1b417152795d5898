// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// A new API key sent to user management; Value is already encrypted.
/// </summary>
[Serializable]
public class AddApiKeyDto
{
    public string? Value { get; set; }
    public DateTime CreatedAt { get; set; }
    public ApiKeyScope Scope { get; set; }
    public ApiKeyType Type { get; set; }
    public string? UserId { get; set; }
}
