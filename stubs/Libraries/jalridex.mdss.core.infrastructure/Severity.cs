// Stand-in for the maker's vulnerability severity enum (jalridex.mdss.core.infrastructure). Minimal
// version written by the models2 helper (core owns this namespace): the members the gateway names.
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Severity of a vulnerability.
/// </summary>
public enum Severity
{
    Unknown = 0,
    Low = 1,
    Medium = 2,
    High = 3,
    Critical = 4,
}
