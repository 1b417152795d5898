/*
 * Names the storage, its protocol and the kind of change, sent as camel-case JSON.
 */
using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Helpers;

public record LowsideConfigurationNotification
{
    public required string StorageName { get; init; }

    public required ProtocolType ProtocolType { get; init; }

    public required LowsideConfigurationChangeType ChangeType { get; init; }
}
