/*
 * Picks a job name: a caller-supplied name, trimmed, when it has any non-whitespace text,
 * otherwise the trigger type followed by the current UTC date.
 */
using Jalridex.Mddso.Api.Dtos.Jobs;

namespace Jalridex.Mddso.Api.Helpers.Jobs
{
    static class JobNameHelper
    {
        public const string DefaultNameDateFormat = "yyyy-MM-dd";
        public static string Resolve(string? providedName, JobTriggerType triggerType)
        {
            if (! string.IsNullOrWhiteSpace(providedName))
            {
                return providedName.Trim();
            }

            // Invariant culture keeps the date text the same whatever the server locale.
            return string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{triggerType} - {DateTime.UtcNow.ToString(DefaultNameDateFormat, System.Globalization.CultureInfo.InvariantCulture)}");
        }
    }
}
