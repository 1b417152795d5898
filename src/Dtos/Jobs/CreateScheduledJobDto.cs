using System.Diagnostics.CodeAnalysis;
using Mddso.Common.Models;
using jalridex.mdcs.common;

namespace Jalridex.Mddso.Api.Dtos.Jobs
{
    /// <summary>
    /// Represents a request to create a new scheduled job.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
    public sealed record CreateScheduledJobDto
    {
        /// <summary>
        /// Gets the optional job name.
        /// </summary>
        public string? Name { get; init; }

        /// <summary>
        /// Gets the requested execution priority.
        /// </summary>
        public MessagePriority? Priority { get; init; }

        /// <summary>
        /// Gets the workflow identifier to execute.
        /// </summary>
        public string? WorkflowId { get; init; }

        /// <summary>
        /// Gets the requested reference selection mode.
        /// </summary>
        [System.Text.Json.Serialization.JsonConverter(typeof(NullableReferenceSelectionModeConverter))]
        public ReferenceSelectionMode? ReferenceSelectionMode { get; init; }

        /// <summary>
        /// Gets the recurrence pattern for the job.
        /// </summary>
        public required RecurrencePatternNullable RecurrencePattern { get; init; }

        /// <summary>
        /// Gets the job targets associated with the new scheduled job.
        /// </summary>
        public required IReadOnlyList<JobTargetDto> Targets { get; init; }
    }
}
