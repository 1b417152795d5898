namespace Jalridex.Mddso.Api.Exceptions;

/// <summary>
/// Represents an error that occurs during scan schedule.
/// </summary>
public class ScanScheduleException : Exception
{
    /// <summary>
    /// Name of the problematic parameter, if any.
    /// </summary>
    public string ParamName { get; }

    /// <summary>
    /// The parameter name is stored as given and may be empty; it is separate from the message
    /// text.
    /// </summary>
    public ScanScheduleException(string paramName, string message)
        : base(message)
    {
        this.ParamName = paramName;
    }
}
