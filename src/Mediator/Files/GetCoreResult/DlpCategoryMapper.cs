/*
 * Turns a per-engine DLP hit dictionary into per-category totals. Build walks each entry, skips
 * entries with no hits, classifies the key with Classify and adds the hit count to the matching
 * field of a fresh DlpCategoryCounts. Several keys in one category are summed into the same field.
 */
using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Mediator.Files.GetCoreResult;

/// <summary>
/// Classifies each DLP engine bucket into a category by its key prefix
/// (credit_card, ssn, government_, ipv4, cidr, adult, pii_, secret_);
/// keys without a known prefix fall back to CustomRegularExpressions.
/// </summary>
internal static class DlpCategoryMapper
{
    /// <summary>
    /// Each member except CustomRegularExpressions has exactly one PrefixMap entry;
    /// CustomRegularExpressions is only reached as the fallback.
    /// </summary>
    internal enum Category
    {
        CreditCards,
        SocialSecurityNumbers,
        GovernmentIds,
        Ipv4Addresses,
        Cidr,
        AdultContent,
        PersonalIdentityDocuments,
        SecretsInTextFiles,
        CustomRegularExpressions,
    }

    // Ordered: specific prefixes must win before the generic CustomRegularExpressions fallback.
    private static readonly IReadOnlyList<(string Prefix, Category Target)> PrefixMap =
    [
        ("credit_card", Category.CreditCards),
        ("ssn", Category.SocialSecurityNumbers),
        ("government_", Category.GovernmentIds),
        ("ipv4", Category.Ipv4Addresses),
        ("cidr", Category.Cidr),
        ("adult", Category.AdultContent),
        ("pii_", Category.PersonalIdentityDocuments),
        ("secret_", Category.SecretsInTextFiles),
    ];

    /// <summary>
    /// Trims and lower-cases the key before matching, so " Credit_Card_Visa" yields CreditCards.
    /// Null, empty, whitespace and unmatched keys yield CustomRegularExpressions. The check is a
    /// plain prefix test, so both "ssn_us" and "ssnlike" map to SocialSecurityNumbers.
    /// </summary>
    internal static Category Classify(string engineKey)
    {
        if (string.IsNullOrWhiteSpace(engineKey))
        {
            return Category.CustomRegularExpressions;
        }

        var key = engineKey.Trim().ToLowerInvariant();
        foreach (var (prefix, target) in PrefixMap)
        {
            if (key.StartsWith(prefix))
            {
                return target;
            }
        }

        return Category.CustomRegularExpressions;
    }

    /// <summary>
    /// A null dictionary returns the fresh counts object with nothing added. For example,
    /// "credit_card_visa" with 2 hits, "credit_card_amex" with 3 and "my_rule" with 1 give
    /// CreditCards 5 and CustomRegularExpressions 1.
    /// </summary>
    internal static DlpCategoryCounts Build(IDictionary<string, DlpInfoHit> hits)
    {
        var counts = new DlpCategoryCounts();
        if (hits == null)
        {
            return counts;
        }

        foreach (var (key, hit) in hits)
        {
            // A null entry or a null hit list counts as zero, so it is skipped and never reaches
            // Classify.
            var count = hit?.Hits?.Count ?? 0;
            if (count == 0)
            {
                continue;
            }

            var category = Classify(key);
            switch (category)
            {
                case Category.CreditCards:
                    counts.CreditCards += count;
                    break;
                case Category.SocialSecurityNumbers:
                    counts.SocialSecurityNumbers += count;
                    break;
                case Category.GovernmentIds:
                    counts.GovernmentIds += count;
                    break;
                case Category.Ipv4Addresses:
                    counts.Ipv4Addresses += count;
                    break;
                case Category.Cidr:
                    counts.Cidr += count;
                    break;
                case Category.AdultContent:
                    counts.AdultContent += count;
                    break;
                case Category.PersonalIdentityDocuments:
                    counts.PersonalIdentityDocuments += count;
                    break;
                case Category.SecretsInTextFiles:
                    counts.SecretsInTextFiles += count;
                    break;
                case Category.CustomRegularExpressions:
                    counts.CustomRegularExpressions += count;
                    break;
                // Reached only if a Category member is added without a matching case here.
                default:
                    throw new InvalidOperationException($"Unhandled DLP category: {category}");
            }
        }

        return counts;
    }
}
