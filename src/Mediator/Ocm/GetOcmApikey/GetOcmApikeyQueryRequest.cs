/*
 * Inputs for the key query: the base address, the registration code sent as a header, and the
 * deployment id placed in the path.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Ocm.GetOcmApikey
{
    public class GetOcmApikeyQueryRequest : IRequest<GetOcmApikeyQueryResponse>
    {
        public required string ServerApi { get; init; }
        public required string RegCode { get; init; }
        public required string DeploymentId { get; init; }
    }
}
