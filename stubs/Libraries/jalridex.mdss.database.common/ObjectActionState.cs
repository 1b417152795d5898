// Stand-in for the maker's database library (jalridex.mdss.database.common): state of one remediation action,
// kept as an integer in object_remediation_actions."ObjectActionState".
namespace jalridex.mdss.database.common;

/// <summary>
/// Outcome of a remediation action applied to a file.
/// </summary>
public enum ObjectActionState
{
    NotApplied = 0,
    Applied = 1,
    Skipped = 2,
    Error = 3
}
