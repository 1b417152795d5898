using jalridex.mdss.core.infrastructure;
using Mddso.Common.Events;
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Microsoft.Extensions.Logging;

namespace Mddso.Common.Helpers;

/// <summary>
/// Builds the message a discovery run needs for a storage: reads the storage's account (cached),
/// turns its credentials JSON into the protocol's credentials message, and lets the derived class
/// shape the protocol-specific message.
/// </summary>
public abstract class DiscoveryHelperBase
{
    private readonly IReadCachedProvider<AccountDto> accountCachedProvider;
    private readonly ICredentialsDeserializer credentialsDeserializer;
    private readonly ILogger logger;

    protected DiscoveryHelperBase(
        IReadCachedProvider<AccountDto> accountCachedProvider,
        ICredentialsDeserializer credentialsDeserializer,
        ILogger logger)
    {
        this.accountCachedProvider = accountCachedProvider;
        this.credentialsDeserializer = credentialsDeserializer;
        this.logger = logger;
    }

    /// <summary>
    /// Null when the storage has no account, the account is unknown or it holds no credentials.
    /// </summary>
    public async Task<DiscoveryStorageMessage?> GetDiscoveryStorageMessage(NewStorage storage,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(storage);

        if (string.IsNullOrWhiteSpace(storage.AccountId))
        {
            logger.LogWarning("Storage {StorageId} has no account; no discovery message is built", storage.Id);
            return null;
        }

        var account = await accountCachedProvider.GetById(storage.AccountId, cancellationToken);
        if (account is null)
        {
            logger.LogWarning("Account {AccountId} of storage {StorageId} was not found", storage.AccountId, storage.Id);
            return null;
        }

        var protocolType = storage.StorageType.ProtocolType;
        var credentials = credentialsDeserializer.Deserialize(protocolType, account.Credentials);
        if (credentials is null)
        {
            logger.LogWarning("Account {AccountId} holds no credentials", account.Id);
            return null;
        }

        return CreateDiscoveryStorageMessage(storage, protocolType, credentials);
    }

    protected abstract DiscoveryStorageMessage CreateDiscoveryStorageMessage(
        GenericStorage storage,
        ProtocolType protocolType,
        CredentialsMessage credentials);
}
