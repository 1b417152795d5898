// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// An API key as kept by user management.
/// </summary>
[Serializable]
public class ApiKeyDto
{
    public string Id { get; set; }
    public string? Value { get; set; }
    public ApiKeyType? Type { get; set; }
    public string? UserId { get; set; }
    public ApiKeyScope? Scope { get; set; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? Expiration { get; set; }
}
