// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// How the content of a connection is organised (shown in reports).
/// </summary>
public enum StorageContentType
{
    None = 0,
    File = 1,
    Host = 2,
    Registry = 3
}
