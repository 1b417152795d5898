using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Jobs
{

    /// <summary>
    ///  Data transfer object representing a request to delete jobs
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
    public sealed record DeleteJobsDto
    {
        /// <summary>
        /// List of jobs to be deleted
        /// </summary>
        public required IReadOnlyList<string> JobIds { get; init; }

    }
}
