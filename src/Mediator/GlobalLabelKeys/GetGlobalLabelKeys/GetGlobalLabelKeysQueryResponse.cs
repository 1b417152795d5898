/*
 * Query result holding the retrieved global label keys. The list is empty after a failure.
 */
using Mddso.Common.Data.Entities;

namespace Jalridex.Mddso.Api.Mediator.GlobalLabelKeys.GetGlobalLabelKeys;

public class GetGlobalLabelKeysQueryResponse : HandlerResponse
{
    public List<GlobalLabelKey> GlobalKeys { get; init; }
}
