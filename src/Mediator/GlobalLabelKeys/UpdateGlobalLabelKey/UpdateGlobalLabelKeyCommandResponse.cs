/*
 * Update result. GlobalKey holds the saved entity only on success.
 */
using Mddso.Common.Data.Entities;

namespace Jalridex.Mddso.Api.Mediator.GlobalLabelKeys.UpdateGlobalLabelKey;

public class UpdateGlobalLabelKeyCommandResponse : HandlerResponse
{
    public GlobalLabelKey? GlobalKey { get; init; }
}
