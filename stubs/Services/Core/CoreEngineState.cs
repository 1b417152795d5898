// Stand-in for the scanning engine (Core): what the engine holds — its API key, engines and scan rules — in one
// place, read by the REST listener (CoreStandIn). Not the real engine.
namespace Jalridex.StandIn.Services.Core;

/// <summary>One engine as <c>stat/engines</c> lists it.</summary>
internal sealed record CoreEngine(string EngineType, bool Active, string State);

/// <summary>
/// A scan rule and the user agents that select it; a rule with no user agents is offered to every
/// caller.
/// </summary>
internal sealed record CoreRule(string Name, IReadOnlyList<string> UserAgents);

/// <summary>
/// The engine's state. The API key comes from <c>CORE_STANDIN_APIKEY</c> (default
/// <see cref="DefaultApiKey"/>); admin routes require it, and any route refuses a wrong one.
/// </summary>
internal sealed class CoreEngineState
{
    public const string DefaultApiKey = "core-standin-key";

    public string ApiKey { get; } =
        Environment.GetEnvironmentVariable("CORE_STANDIN_APIKEY") is { Length: > 0 } key ? key : DefaultApiKey;

    public IReadOnlyList<CoreEngine> Engines { get; } =
    [
        new("av", true, "production"),
        new("sbom", false, "production"),
        new("dlp", false, "stopped")
    ];

    /// <summary>
    /// The rules; "Partner Upload" is selected by a user agent that <c>file/rules</c> is never asked
    /// for, so only the admin listing shows it.
    /// </summary>
    public IReadOnlyList<CoreRule> Rules { get; } =
    [
        new("MetaDefender Software Supply Chain", ["mdssc"]),
        new("Default", []),
        new("Secure Build", ["mdss", "mdssc"]),
        new("Partner Upload", ["partner"])
    ];

    /// <summary>
    /// The rules a <c>file/rules</c> caller with this user agent (or none) may use.
    /// </summary>
    public IEnumerable<CoreRule> RulesFor(string? userAgent) =>
        Rules.Where(rule => rule.UserAgents.Count == 0 || (userAgent is not null && rule.UserAgents.Contains(userAgent)));
}
