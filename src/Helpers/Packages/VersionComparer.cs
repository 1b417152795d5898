/*
 * Orders version strings by parsing each into an epoch, a numeric release list, a kind rank and
 * qualifier tokens, then comparing those fields in that order. Compare and SameMajor parse both
 * inputs afresh on every call, so nothing is cached or shared beyond the read-only token tables.
 * Parsing drops any '+' suffix and one leading v/V, takes an epoch ending at '!' or ':', and
 * splits the rest into letter and digit runs. Leading numeric runs form the release and the
 * remainder is the qualifier. Example: 1.0.dev1 < 1.0a1 < 1.0 < 1.0.post1.
 */
using System.Numerics;
using System.Text;

namespace Jalridex.Mddso.Api.Helpers.Packages;

/// <summary>
/// Pragmatic, format-aware version comparison.
///
/// Implements an ecosystem-agnostic reading of PEP 440 / semver ordering so the
/// comparison is meaningful for npm, maven, pypi, and other ecosystems rather
/// than a naive string compare. Epochs are honoured and local version segments
/// are ignored; calendar-aware and format-specific semantics are intentionally
/// out of scope.
/// </summary>
public static class VersionComparer
{
    /// <summary>
    /// Ranks for the word that opens the qualifier. CompareTo checks them only after release
    /// numbers tie, so a dev build sorts below a pre-release, which sorts below the plain release,
    /// which sorts below a post-release.
    /// </summary>
    private const int KindDev = 0;
    private const int KindPre = 1;
    private const int KindRelease = 2;
    private const int KindPost = 3;

    /// <summary>
    /// Matched case-insensitively against the first qualifier token only; any other leading word,
    /// such as a, b or rc, is treated as a pre-release.
    /// </summary>
    private static readonly string[] PostTokens = ["post", "rev", "r"];
    private static readonly string[] DevTokens = ["dev"];

    /// <summary>
    /// Compares two version strings, returning negative / zero / positive when
    /// <paramref name="a"/> is lower than, equal to, or higher than <paramref name="b"/>.
    /// </summary>
    public static int Compare(string a, string b)
    {
        var left = ParsedVersion.Parse(a);
        var right = ParsedVersion.Parse(b);
        return left.CompareTo(right);
    }

    /// <summary>
    /// True when both versions share the same numeric major (first numeric
    /// release segment).
    /// </summary>
    public static bool SameMajor(string a, string b)
    {
        var left = ParsedVersion.Parse(a);
        var right = ParsedVersion.Parse(b);
        // Only the first release number is compared; a version with no numeric release counts as
        // major 0, so "" and "0.9" report the same major.
        return left.Major == right.Major;
    }

    /// <summary>
    /// Parsed form of one version string, built only through Parse and compared field by field in
    /// CompareTo.
    /// </summary>
    private sealed class ParsedVersion
    {
        private readonly long _epoch;
        private readonly List<BigInteger> _release;
        private readonly int _kindRank;
        private readonly List<Token> _qualifier;

        private ParsedVersion(long epoch, List<BigInteger> release, int kindRank, List<Token> qualifier)
        {
            _epoch = epoch;
            _release = release;
            _kindRank = kindRank;
            _qualifier = qualifier;
        }

        public BigInteger Major => _release.Count > 0 ? _release[0] : BigInteger.Zero;

        public static ParsedVersion Parse(string version)
        {
            // Blank or null input becomes epoch 0, empty release and release kind, which compares
            // equal to "0" and "0.0".
            if (string.IsNullOrWhiteSpace(version))
            {
                return new ParsedVersion(0, [], KindRelease, []);
            }

            var trimmed = version.Trim();

            // Drop local segment (+...) — local versions do not participate in ordering here.
            var plus = trimmed.IndexOf('+');
            if (plus >= 0)
            {
                trimmed = trimmed[..plus];
            }

            // Only a single leading v or V is removed, and only after the local segment is cut, so
            // "v1.2+build" reads as 1.2.
            if (trimmed.Length > 0 && (trimmed[0] == 'v' || trimmed[0] == 'V'))
            {
                trimmed = trimmed[1..];
            }

            long epoch = 0;
            // Text before the first '!' or ':' is the epoch; if it is not a valid long the epoch
            // stays 0 but that text is still discarded. For example, "2!1.0" gives epoch 2 and
            // release [1, 0].
            var epochEnd = trimmed.IndexOfAny(['!', ':']);
            if (epochEnd >= 0)
            {
                if (long.TryParse(trimmed[..epochEnd], out var parsedEpoch))
                {
                    epoch = parsedEpoch;
                }

                trimmed = trimmed[(epochEnd + 1)..];
            }

            var tokens = Tokenize(trimmed);

            var release = new List<BigInteger>();
            var index = 0;
            // The release is the leading run of numeric tokens, and the first non-numeric token
            // ends it. In "1.0rc2" the tokens 1, 0, rc, 2 give release [1, 0] and qualifier [rc,
            // 2].
            while (index < tokens.Count && BigInteger.TryParse(tokens[index], out var number))
            {
                release.Add(number);
                index++;
            }

            var qualifierTokens = new List<Token>();
            for (var i = index; i < tokens.Count; i++)
            {
                qualifierTokens.Add(Token.From(tokens[i]));
            }

            return new ParsedVersion(epoch, release, KindOf(tokens, index), qualifierTokens);
        }

        public int CompareTo(ParsedVersion other)
        {
            // Epoch outranks everything else: "1!0.1" sorts above "9.9" whatever the release
            // numbers are.
            var epochCompare = _epoch.CompareTo(other._epoch);
            if (epochCompare != 0)
            {
                return epochCompare;
            }

            var releaseCompare = CompareRelease(_release, other._release);
            if (releaseCompare != 0)
            {
                return releaseCompare;
            }

            var kindCompare = _kindRank.CompareTo(other._kindRank);
            if (kindCompare != 0)
            {
                return kindCompare;
            }

            return CompareQualifier(_qualifier, other._qualifier);
        }

        /// <summary>
        /// qualifierStart equals tokens.Count when the version is purely numeric, which gives
        /// release kind; otherwise the lowercased first qualifier token picks post, dev or pre.
        /// </summary>
        private static int KindOf(List<string> tokens, int qualifierStart)
        {
            if (qualifierStart >= tokens.Count)
            {
                return KindRelease;
            }

            var leader = tokens[qualifierStart].ToLowerInvariant();
            if (Array.IndexOf(PostTokens, leader) >= 0)
            {
                return KindPost;
            }

            if (Array.IndexOf(DevTokens, leader) >= 0)
            {
                return KindDev;
            }

            return KindPre;
        }

        private static int CompareRelease(List<BigInteger> left, List<BigInteger> right)
        {
            // Missing positions count as zero, so "1.0" equals "1.0.0" and "1.2" beats "1.1.9" at
            // the second position.
            var length = Math.Max(left.Count, right.Count);
            for (var i = 0; i < length; i++)
            {
                var leftValue = i < left.Count ? left[i] : BigInteger.Zero;
                var rightValue = i < right.Count ? right[i] : BigInteger.Zero;
                var compare = leftValue.CompareTo(rightValue);
                if (compare != 0)
                {
                    return compare;
                }
            }

            return 0;
        }

        private static int CompareQualifier(List<Token> left, List<Token> right)
        {
            var length = Math.Max(left.Count, right.Count);
            for (var i = 0; i < length; i++)
            {
                // For example, "1.0a" sorts below "1.0a1".
                if (i >= left.Count)
                {
                    // Fewer qualifier segments sort first, so shorter < longer.
                    return -1;
                }

                if (i >= right.Count)
                {
                    return 1;
                }

                var compare = left[i].CompareTo(right[i]);
                if (compare != 0)
                {
                    return compare;
                }
            }

            return 0;
        }
    }

    /// <summary>
    /// One comparable segment of a version: either a numeric run or a literal
    /// run of letters (pre-release/post leaders compare by their letter form).
    /// </summary>
    private readonly struct Token : IComparable<Token>
    {
        private readonly bool _isNumeric;
        private readonly BigInteger _numericValue;
        private readonly string _text;

        public Token(bool isNumeric, BigInteger numericValue, string text)
        {
            _isNumeric = isNumeric;
            _numericValue = numericValue;
            _text = text;
        }

        public static Token From(string raw)
        {
            return BigInteger.TryParse(raw, out var number)
                ? new Token(true, number, raw)
                : new Token(false, BigInteger.Zero, raw);
        }

        /// <summary>
        /// Numbers compare by value and sort above words, so "beta.2" ranks above "beta.x"; two
        /// words compare by ordinal, case-sensitive text.
        /// </summary>
        public int CompareTo(Token other)
        {
            if (_isNumeric && other._isNumeric)
            {
                return _numericValue.CompareTo(other._numericValue);
            }

            if (_isNumeric)
            {
                return 1;
            }

            if (other._isNumeric)
            {
                return -1;
            }

            return string.CompareOrdinal(_text, other._text);
        }
    }

    /// <summary>
    /// Splits on every character that is not a letter or digit, and also where letters switch to
    /// digits or back. Separators never become tokens, and consecutive separators yield no empty
    /// tokens because Flush skips an empty buffer.
    /// </summary>
    private static List<string> Tokenize(string value)
    {
        var tokens = new List<string>();
        var current = new StringBuilder();
        var currentIsDigit = false;

        foreach (var ch in value)
        {
            if (!char.IsLetterOrDigit(ch))
            {
                Flush(tokens, current);
                continue;
            }

            var isDigit = char.IsDigit(ch);
            // A change between digit and letter closes the current token, so "rc10" becomes rc and
            // 10.
            if (current.Length > 0 && isDigit != currentIsDigit)
            {
                Flush(tokens, current);
            }

            current.Append(ch);
            currentIsDigit = isDigit;
        }

        Flush(tokens, current);
        return tokens;
    }

    private static void Flush(List<string> tokens, StringBuilder current)
    {
        if (current.Length == 0)
        {
            return;
        }

        tokens.Add(current.ToString());
        current.Clear();
    }
}
