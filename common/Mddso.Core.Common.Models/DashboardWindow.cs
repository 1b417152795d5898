using System.Text.Json.Serialization;

namespace Mddso.Core.Common.Models;

/// <summary>
/// Recency window of the dashboard's summary and trend charts. Only members with a
/// <see cref="JsonStringEnumMemberNameAttribute"/> are accepted on the wire.
/// </summary>
public enum DashboardWindow
{
    [JsonStringEnumMemberName("week")]
    Week,

    [JsonStringEnumMemberName("month")]
    Month,

    [JsonStringEnumMemberName("quarter")]
    Quarter,

    [JsonStringEnumMemberName("year")]
    Year,
}
