using System.Text.RegularExpressions;
using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Mediator.Files.GetCoreResult;

/// <summary>
/// Derives fields on a <see cref="HitEntry"/> in place:
///   * <see cref="HitEntry.Line"/> / <see cref="HitEntry.Column"/> parsed from <see cref="HitEntry.Location"/>
///     ("Line 42, Character 17" → Line=42, Column=17)
///   * <see cref="HitEntry.RedactionStatus"/> set to <see cref="RedactionStatus.Success"/> when
///     <see cref="HitEntry.TryRedact"/> is true and <see cref="RedactionStatus.Failed"/> when it is false;
///     left untouched when TryRedact is absent.
/// </summary>
internal static partial class HitEntryProjector
{
    internal static void Project(HitEntry hit)
    {
        // The DLP projection loop skips null entries before calling here, so a null hit is a
        // caller error.
        ArgumentNullException.ThrowIfNull(hit);

        if (!string.IsNullOrEmpty(hit.Location))
        {
            // The pattern is anchored, so only an exact "Line N, Character M" string matches;
            // anything else leaves Line and Column unchanged.
            var m = LocationRegex().Match(hit.Location);
            if (m.Success
                && int.TryParse(m.Groups[1].Value, out var line)
                && int.TryParse(m.Groups[2].Value, out var column))
            {
                hit.Line = line;
                hit.Column = column;
            }
        }

        if (hit.TryRedact.HasValue)
        {
            hit.RedactionStatus = hit.TryRedact.Value
                ? RedactionStatus.Success
                : RedactionStatus.Failed;
        }
    }

    [GeneratedRegex(@"^Line (\d+), Character (\d+)$")]
    private static partial Regex LocationRegex();
}
