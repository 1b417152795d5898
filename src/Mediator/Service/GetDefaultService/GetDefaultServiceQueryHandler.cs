/*
 * Resolves the ID of the storage named DefaultStorage, creating that storage when the lookup
 * fails. The handler publishes a GetStorageByName query as an RPC over the event bus for the
 * current tenant. On any non-success result it sends an add-service command through the mediator
 * and returns the new ID. Otherwise it reads the ID from the RPC response content. Failures are
 * logged and returned as Error results rather than thrown.
 */
using MediatR;
using Jalridex.Mddso.Api.EventBus;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using System.Text.Json.Nodes;
using Mddso.Common.Events;
using Mddso.Common.Models;
using Mddso.Common.RpcResponses;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Dtos.Service.GetService;
using Jalridex.Mddso.Api.Mediator.Service.AddService;

namespace Jalridex.Mddso.Api.Mediator.Service.GetDefaultService;

public class GetDefaultServiceQueryHandler : IRequestHandler<GetDefaultServiceQuery, GetDefaultServiceQueryResponse>
{
    private readonly IEventBusService _eventBus;

    private readonly IMediator _mediator;
    
    private readonly IEventBusTenantProvider _tenantProvider;
    
    private readonly ILogger<GetDefaultServiceQueryHandler> _logger;

    public GetDefaultServiceQueryHandler(IEventBusService eventBus, IMediator mediator,
        IEventBusTenantProvider tenantProvider, ILogger<GetDefaultServiceQueryHandler> logger)
    {
        _eventBus = eventBus;
        _mediator = mediator;
        _tenantProvider = tenantProvider;
        _logger = logger;
    }

    public async Task<GetDefaultServiceQueryResponse> Handle(GetDefaultServiceQuery request,
        CancellationToken cancellationToken)
    {
        var defaultStorageQuery = new GetStorageByNameRequest { Name = "DefaultStorage" };

        // Content carries the name query serialized to a JSON object, and TenantId scopes the
        // lookup to the tenant the provider reports.
        var storageDbQueryMessage = new StorageDbQueryMessage
        {
            TenantId = _tenantProvider.TenantId,
            DbQueryType = DbQueryType.GetStorageByName,
            Content = JsonObject.Create(JsonSerializer.SerializeToElement(defaultStorageQuery))
        };

        var response = await _eventBus.PublishRpc<StorageDbQueryMessage, StorageDbQueryRpcResponse>(storageDbQueryMessage, cancellationToken);

        // Any result other than Success takes the creation path, not only a not-found result.
        if (response.Result != jalridex.mdss.eventbus.common.RpcResponse.ResultType.Success)
        {
            // The default storage has no protocol, and its credentials and source are empty JSON
            // objects; its name matches the one used in the lookup above.
            var addStorageRequest = new AddServiceCommandRequest
            {
                VendorType = VendorType.DefaultStorage,
                ProtocolType = ProtocolType.NoProtocol,
                Credentials = "{}",
                Source = "{}",
                UserInfo = request.UserInfo,
                Name = "DefaultStorage"
            };

            var addStorageResponse = await _mediator.Send(addStorageRequest, cancellationToken);

            if (addStorageResponse.Result != AddServiceCommandResponse.ResultType.Success)
            {
                _logger.LogError("Default storage creation failed");
                // On this error path StorageId is an empty string, while the not-found path below
                // leaves it unset, so callers should test Result rather than StorageId.
                return new GetDefaultServiceQueryResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    StorageId = string.Empty
                };
            }
            
            return new GetDefaultServiceQueryResponse
            {
                Result = HandlerResponse.ResultType.Success,
                StorageId = addStorageResponse?.ServiceInformation?.Id
            };
        }

        // Reads the Id property of the returned JSON; a null response, content or Id gives null
        // and leads to the error path.
        var id = response?.Content?["Id"]?.GetValue<string>();
        if (id is null)
        {
            _logger.LogError("Default storage not found after enumeration");
            return new GetDefaultServiceQueryResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Default storage not found after enumeration."
            };
        }

        return new GetDefaultServiceQueryResponse
        {
            Result = HandlerResponse.ResultType.Success,
            StorageId = id
        };
    }
}
