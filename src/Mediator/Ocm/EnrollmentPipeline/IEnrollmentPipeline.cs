namespace Jalridex.Mddso.Api.Mediator.Ocm.EnrollmentPipeline;

/// <summary>
/// Enrolls this deployment with an OCM console: licence lookup, key request, enroll call, stored record update.
/// </summary>
public interface IEnrollmentPipeline
{
    /// <summary>
    /// Runs the enrollment steps in order and stops at the first failing one.
    /// </summary>
    Task<EnrollmentPipelineCommandResponse> Handle(EnrollmentPipelineCommandRequest request, CancellationToken cancellationToken);
}
