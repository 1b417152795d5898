namespace Mddso.Common.Data.Entities;

/// <summary>
/// The single highside (receiver) setup (table <c>global_highside_configuration</c>).
/// </summary>
public class GlobalHighsideConfiguration
{
    /// <summary>
    /// Id of the one stored row.
    /// </summary>
    public const string SingletonId = "global";

    public string Id { get; set; } = SingletonId;

    public PushBehaviour PushBehaviour { get; set; }

    public bool Enabled { get; set; }

    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}
