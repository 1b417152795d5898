namespace Jalridex.Mddso.Api.Mediator.Ocm.UnEnrollmentPipeline;

/// <summary>
/// Detaches this deployment from its OCM console and resets the stored enrollment record.
/// </summary>
public interface IUnEnrollmentPipeline
{
    /// <summary>
    /// Runs the unenrollment steps.
    /// </summary>
    Task<UnEnrollmentPipelineCommandResponse> Handle(UnEnrollmentPipelineCommandRequest request, CancellationToken cancellationToken);
}
