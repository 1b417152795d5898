namespace Mddso.Common.Data.Enums;

/// <summary>
/// Constants of the data layer; callers import <see cref="MessageConstants"/> statically.
/// </summary>
public static class DataConstants
{
    /// <summary>Message constants of the data layer.</summary>
    public static class MessageConstants
    {
    }
}
