/*
 * Lists the tenant's external logger configurations by asking another service over the event bus.
 * Handle sends a RetrieveExternalLoggersRpcEvent tagged with the current tenant ID and awaits the
 * RPC reply. A NotFound reply becomes NotFound, and any other non-success becomes Error; both
 * carry the reply's message and key with no entries. On success, each entry is mapped to a DTO
 * whose connection settings are converted according to its logger type.
 */
using MediatR;
using Jalridex.Mddso.Api.EventBus.Events.ExternalLoggers;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.Helpers;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.ExternalLoggers.Enumerate;

public class EnumerateExternalLoggersQueryHandler(IEventBusService eventBusService, IEventBusTenantProvider tenantProvider)
    : IRequestHandler<EnumerateExternalLoggersQuery, EnumerateExternalLoggersQueryResponse>
{
    public async Task<EnumerateExternalLoggersQueryResponse> Handle(EnumerateExternalLoggersQuery request, CancellationToken cancellationToken)
    {
        // Stops before anything is published if the caller has already cancelled.
        cancellationToken.ThrowIfCancellationRequested();

        var rpcResponse = await eventBusService.PublishRpc<RetrieveExternalLoggersRpcEvent, RetrieveExternalLoggersRpcResponse>(
            new RetrieveExternalLoggersRpcEvent { TenantId = tenantProvider.TenantId },
            cancellationToken).ConfigureAwait(false);

        if (rpcResponse.Result != RpcResponse.ResultType.Success)
        {
            return new EnumerateExternalLoggersQueryResponse
            {
                Result = rpcResponse.Result == RpcResponse.ResultType.NotFound
                    ? HandlerResponse.ResultType.NotFound
                    : HandlerResponse.ResultType.Error,
                ResponseMessage = rpcResponse.ResponseMessage,
                ResponseKey = rpcResponse.ResponseKey,
                Entries = [],
            };
        }

        // Entries is a deferred Select, so ExternalLoggerHelper.ConvertToDto runs when the
        // response is enumerated, and again on each further enumeration.
        return new EnumerateExternalLoggersQueryResponse
        {
            Result = HandlerResponse.ResultType.Success,
            Entries = rpcResponse.Entries.Select(e => new ExternalLoggerConfigDto
            {
                Id = e.Id,
                IsEnabled = e.IsEnabled,
                LoggerType = e.LoggerType,
                ConnectionSettings = ExternalLoggerHelper.ConvertToDto(e.LoggerType, e.ConnectionSettings),
            }),
        };
    }
}
