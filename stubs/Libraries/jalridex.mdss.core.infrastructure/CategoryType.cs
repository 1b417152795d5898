// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Broad kind of content a storage protocol serves.
/// </summary>
public enum CategoryType
{
    None = 0,
    File = 1,
    Host = 2,
    Registry = 3,
    Gateway = 4
}
