/*
 * Result type for the unenrollment pipeline, adding nothing to HandlerResponse.
 */
namespace Jalridex.Mddso.Api.Mediator.Ocm.UnEnrollmentPipeline
{
    public sealed class UnEnrollmentPipelineCommandResponse : HandlerResponse
    {
    }
}
