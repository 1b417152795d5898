// Stand-in for the maker's shared common library (jalridex.mdcs.common): REST, JSON and MediatR response helpers.
namespace jalridex.mdcs.common;

/// <summary>
/// Versions shared by the products.
/// </summary>
public static class CommonVersions
{
    /// <summary>
    /// Version reported by development builds, which carry no BUILD_VERSION.
    /// </summary>
    public static readonly Version DevelopmentVersion = new(0, 0, 0);
}
