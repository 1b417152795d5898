// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Resolves the address under which this service instance is reachable by its siblings.
/// </summary>
public interface IDnsResolver
{
    string ServiceAddress { get; }
}
