namespace Mddso.Common.Data.Entities;

/// <summary>
/// How the highside pushes a received bundle into its target repository. Stored and sent as
/// numbers, so existing values must not change.
/// </summary>
public enum PushBehaviour
{
    /// <summary>
    /// Push the received references over the existing ones.
    /// </summary>
    Overwrite = 0,

    /// <summary>
    /// Push only references the target does not have yet.
    /// </summary>
    KeepExisting = 1
}
