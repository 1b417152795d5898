namespace Mddso.Common.Data.Entities;

/// <summary>
/// The single lowside (sender) setup: where the highside peer gateway is and the API key used to
/// call it (table <c>global_lowside_configuration</c>; the token is stored encrypted).
/// </summary>
public class GlobalLowsideConfiguration
{
    /// <summary>
    /// Id of the one stored row.
    /// </summary>
    public const string SingletonId = "global";

    public string Id { get; set; } = SingletonId;

    /// <summary>
    /// Base address of the highside gateway, for example <c>https://highside.example</c>.
    /// </summary>
    public string HighsideAddress { get; set; } = string.Empty;

    /// <summary>
    /// API key sent to the highside (plain text in memory, encrypted in the table).
    /// </summary>
    public string AuthorizationToken { get; set; } = string.Empty;

    public bool Enabled { get; set; }

    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}
