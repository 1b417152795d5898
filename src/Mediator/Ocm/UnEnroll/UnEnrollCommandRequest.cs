/*
 * Detach inputs: the base address, the deployment id for the path, and the key sent as the api-key
 * header.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Ocm.UnEnroll
{
    public sealed class UnEnrollCommandRequest : IRequest<UnEnrollCommandResponse>
    {
        public required string ServerApi { get; init; }
        public required string DeploymentId { get; init; }
        public required string ApiKey { get; init; }
    }
}
