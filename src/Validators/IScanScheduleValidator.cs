using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Validators;

public interface IScanScheduleValidator
{
    /// <summary>
    /// Validates if a recurrence pattern is valid.
    /// </summary>
    /// <param name="recurrencePattern">The recurrence pattern model to validate.</param>
    /// <returns>True if the scan schedule is valid, false otherwise.</returns>
    bool ValidateSchedule(RecurrencePatternNullable recurrencePattern);
}
