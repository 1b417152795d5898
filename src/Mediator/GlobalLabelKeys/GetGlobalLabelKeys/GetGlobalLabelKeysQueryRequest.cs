/*
 * An empty query. Sending it asks for every global label key.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.GlobalLabelKeys.GetGlobalLabelKeys;

public class GetGlobalLabelKeysQueryRequest : IRequest<GetGlobalLabelKeysQueryResponse>
{
}
