/*
 * Holds constant title and summary texts for version-two job endpoints: starting Scan Now and
 * Real-Time Protection jobs, creating scheduled jobs, cancelling, listing, fetching by id and bulk
 * deleting.
 */
namespace Jalridex.Mddso.Api.OpenApi;

internal static class OpenApiDocumentationForJobs
{
    public const string JobsControllerTitle = "Manage Jobs (V2)";

    /// <summary>
    /// Joined from two literals with +; since both are constants the result is still a compile-time
    /// constant, usable wherever a constant string is required.
    /// </summary>
    public const string StartJobSummary =
        "Start a Scan Now job over one or more targets (each target carries its own StorageId, so a single " +
        "job may mix protocols)";

    public const string StartRtpJobSummary =
        "Start a Real-Time Protection job over one or more targets (each target carries its own StorageId)";

    public const string CreateScheduledJobSummary = "Create a scheduled job with a recurrence pattern";

    /// <summary>
    /// Documents a side effect clients rely on: cancelling a RealTime job turns RTP off too.
    /// </summary>
    public const string CancelJobSummary = "Cancel a job (for RealTime jobs this disables RTP)";

    public const string GetJobsSummary = "List jobs (paginated, queryable by trigger type)";

    public const string GetJobByIdSummary = "Get a single job by id";

    public const string DeleteJobsSummary = "Bulk delete jobs (trigger-agnostic)";
}
