/*
 * Result of the default storage query, adding the resolved storage ID.
 */
namespace Jalridex.Mddso.Api.Mediator.Service.GetDefaultService;

public class GetDefaultServiceQueryResponse : HandlerResponse
{
    public string? StorageId { get; init; }
}
