/*
 * Defines the audit log message carried over RPC and a normalizer for it. ToEnumVerifiedEntries
 * materializes the incoming sequence, replaces any LogType or Category value outside its enum's
 * declared members with Other, and returns the same message objects.
 */
using System.Diagnostics.CodeAnalysis;
using Jalridex.Mddso.Api.Enums.Audit;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Models.Audit;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public sealed class AuditLogRpcMessage
{
    public required string Id { get; init; }

    public required AuditLogLevel Level { get; init; }

    public required LogPropertiesRpcMessage Properties { get; set; }

    public required string RenderedMessage { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public sealed class LogPropertiesRpcMessage
{
    /// <summary>
    /// Settable, unlike most members, so ToEnumVerifiedEntries can overwrite an undefined value;
    /// Category below is settable for the same reason.
    /// </summary>
    public required AuditLogType LogType { get; set; }

    public required AuditCategoryType Category { get; set; }

    public required DateTime EventTimestamp { get; init; }

    public required string UserId { get; init; }

    public required string UserName { get; init; }
}

public static class AuditLogMapper
{
    /// <summary>
    /// Enum fields may carry values that are out of range.
    /// Coerce out-of-range values to the corresponding .Other so the columns
    /// always contain valid enum values. Mutation is in-place.
    /// </summary>
    public static IEnumerable<AuditLogRpcMessage> ToEnumVerifiedEntries(
        this IEnumerable<AuditLogRpcMessage> auditLogRpcMessages)
    {
        // Materializing first enumerates the source once and makes the corrections happen before
        // the list is returned, rather than lazily.
        var entries = auditLogRpcMessages.ToList();
        foreach (var properties in entries.Select(e => e.Properties))
        {
            // For example, a LogType cast from an integer that matches no member fails IsDefined
            // and becomes AuditLogType.Other.
            if (!Enum.IsDefined(properties.LogType))
            {
                properties.LogType = AuditLogType.Other;
            }

            if (!Enum.IsDefined(properties.Category))
            {
                properties.Category = AuditCategoryType.Other;
            }
        }

        return entries;
    }
}
