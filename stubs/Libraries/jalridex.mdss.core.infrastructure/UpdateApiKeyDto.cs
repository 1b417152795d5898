// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// New values of an existing API key; Value is already encrypted.
/// </summary>
[Serializable]
public class UpdateApiKeyDto
{
    public string? Value { get; set; }
}
