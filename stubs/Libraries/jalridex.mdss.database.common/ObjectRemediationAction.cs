// Stand-in for the maker's database library (jalridex.mdss.database.common): the well-known remediation action
// outcomes, each naming the ObjectActionState it is stored as.
namespace jalridex.mdss.database.common;

/// <summary>
/// Named remediation action outcomes; State is the value stored in the database.
/// </summary>
public sealed class ObjectRemediationAction
{
    public static readonly ObjectRemediationAction OpNotApplied = new("NotApplied", ObjectActionState.NotApplied);
    public static readonly ObjectRemediationAction Applied = new("Applied", ObjectActionState.Applied);
    public static readonly ObjectRemediationAction Skipped = new("Skipped", ObjectActionState.Skipped);
    public static readonly ObjectRemediationAction Error = new("Error", ObjectActionState.Error);

    private ObjectRemediationAction(string name, ObjectActionState state)
    {
        Name = name;
        State = state;
    }

    public string Name { get; }

    public ObjectActionState State { get; }

    public override string ToString() => Name;
}
