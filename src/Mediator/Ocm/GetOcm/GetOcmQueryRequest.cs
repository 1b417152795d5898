/*
 * Parameterless query that asks for the stored OCM record.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Ocm.GetOcm
{
    public sealed class GetOcmQueryRequest : IRequest<GetOcmQueryResponse>
    {
    }
}
