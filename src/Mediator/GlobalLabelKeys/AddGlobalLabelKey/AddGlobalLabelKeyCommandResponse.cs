/*
 * Add result. GlobalKey holds the created entity only on success.
 */
using Mddso.Common.Data.Entities;

namespace Jalridex.Mddso.Api.Mediator.GlobalLabelKeys.AddGlobalLabelKey;

public class AddGlobalLabelKeyCommandResponse : HandlerResponse
{
    public GlobalLabelKey? GlobalKey { get; init; }
}
