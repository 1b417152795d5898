/*
 * Tests an SMTP configuration by publishing an RPC event on the event bus and waiting for the
 * reply. It reports true only when the reply's result is Success, so any other result becomes
 * false.
 */
using Mddso.Common.Events;
using Mddso.Common.Data.Entities;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Smtp.Helpers;

internal sealed class SmtpConfigTester(
    EventBus.IEventBusService eventBusService,
    IEventBusTenantProvider tenantProvider) : ISmtpConfigTester
{

    public async Task<bool> TestSmtpConfig(global::Mddso.Common.Data.Entities.Smtp smtpConfig,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The event carries the current tenant id, the complete configuration and, as recipient,
        // the configuration's own sender address.
        RpcResponse response = await eventBusService.PublishRpc<TestSmtpRpcEvent, RpcResponse>(new TestSmtpRpcEvent{
            TenantId = tenantProvider.TenantId,
            SmtpConfiguration = smtpConfig,
            Recipient = smtpConfig.SenderAddress
        }, cancellationToken);
        return response.Result == RpcResponse.ResultType.Success;
    }
}
