namespace Jalridex.Mddso.Api.EventBus.Events.ExternalLoggers;

/// <summary>
/// Operation type to be performed on external logger.
/// </summary>
public enum ExternalLoggerOperationType
{
    /// <summary>
    /// No explicit values are given, so these are ordinals from zero and the order matters wherever
    /// the number is stored or sent.
    /// </summary>
    Add,
    Delete,
    Update,
    UpdateStatus
}
