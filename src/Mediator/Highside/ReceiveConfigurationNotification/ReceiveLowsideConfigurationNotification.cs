/*
 * Mediator request describing one lowside storage configuration change: the storage name, its
 * protocol and the kind of change, all required.
 */
using MediatR;
using Mddso.Common.Models;
using Jalridex.Mddso.Api.Helpers;

namespace Jalridex.Mddso.Api.Mediator.Highside.ReceiveConfigurationNotification;

public class ReceiveLowsideConfigurationNotification : IRequest<ReceiveLowsideConfigurationNotificationResponse>
{
    public required string StorageName { get; init; }
    public required ProtocolType ProtocolType { get; init; }
    public required LowsideConfigurationChangeType ChangeType { get; init; }
}
