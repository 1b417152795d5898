namespace Jalridex.Mddso.Api.Dtos.MdCore;

/// <summary>
/// Conversions of <see cref="MdCoreRuleWithNameDto"/>.
/// </summary>
public static class MdCoreRuleWithNameDtoExtensions
{
    /// <summary>
    /// Turns rule names listed for one user agent into rules carrying that agent; a null or empty
    /// agent (the rules listed without a user agent header) gives rules with no agents.
    /// </summary>
    public static ICollection<MdCoreRuleDto> ToMdCoreRules(this IEnumerable<MdCoreRuleWithNameDto> rules, string? userAgent)
    {
        string[] userAgents = string.IsNullOrEmpty(userAgent) ? [] : [userAgent];
        return rules
            .Where(rule => !string.IsNullOrEmpty(rule.Name))
            .Select(rule => new MdCoreRuleDto { Name = rule.Name, UserAgents = userAgents })
            .ToList();
    }
}
