/*
 * Builds the discovery storage message for a storage by picking a typed credentials message from
 * the protocol type. It copies the storage name and protocol type, and uses the account cache
 * provider, credentials deserializer and logger that it passes to the base helper. Only DirectFile
 * is mapped; any other protocol throws.
 */
using Mddso.Common.Events;
using Mddso.Common.Helpers;
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using jalridex.mdss.core.infrastructure;
using Jalridex.Mddso.Api.Integrations.DirectFile;
using Microsoft.Extensions.Logging;

namespace Jalridex.Mddso.Api.Helpers;

public class ApiDiscoveryHelper : DiscoveryHelperBase
{

    public ApiDiscoveryHelper(
        IReadCachedProvider<AccountDto> accountCachedProvider,
        ICredentialsDeserializer credentialsDeserializer,
        ILogger<ApiDiscoveryHelper> logger)
        : base(accountCachedProvider, credentialsDeserializer, logger)
    { }

    protected override DiscoveryStorageMessage CreateDiscoveryStorageMessage(
        GenericStorage storage,
        ProtocolType protocolType,
        CredentialsMessage credentials)
    {
        // DirectFile creates a message typed with DirectFileCredentialsMessage. Any other value,
        // including a new enum member added later, throws NotSupportedException.
        return protocolType switch
        {
            ProtocolType.DirectFile => CreateMessage<DirectFileCredentialsMessage>(storage, protocolType, credentials),

            _ => throw new NotSupportedException($"{protocolType} discovery storage message creation is not supported!")
        };
    }

    private static DiscoveryStorageMessage<T> CreateMessage<T>(GenericStorage storage, ProtocolType protocolType, CredentialsMessage credentials)
        where T : CredentialsMessage
    {
        // The cast to T throws InvalidCastException when the credentials passed in are not a T.
        // The protocol type is wrapped in a new StorageTypeMessage.
        return new DiscoveryStorageMessage<T>
        {
            Name = storage.Name,
            Credentials = (T)credentials,
            StorageType = new StorageTypeMessage { ProtocolType = protocolType }
        };
    }
}
