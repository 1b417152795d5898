/*
 * Parameterless command; the handler reads everything it needs from the repository.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Ocm.UnEnrollmentPipeline
{ 
    public sealed class UnEnrollmentPipelineCommandRequest : IRequest<UnEnrollmentPipelineCommandResponse>
    {
    }
}
