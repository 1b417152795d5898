namespace Mddso.Common.Models;

/// <summary>
/// Time window relative to now, for filters and clean-up.
/// </summary>
public enum TimeFrame
{
    All,
    Hour1,
    Hours2,
    Hours3,
    Day1,
    Day2,
    Day3,
    Day7,
    Day30,
    Day90,
    Days7,
    Days30,
    Days90,
    ClearAll,
}
