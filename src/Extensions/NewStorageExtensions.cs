/*
 * Builds StorageMessage objects for storage messaging, either from a NewStorage record or by
 * copying an existing message. Only the fields listed in each initializer are set, so any other
 * StorageMessage property keeps its default.
 */
using Mddso.Common.Events.Discovery;
using Mddso.Common.Models;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Extensions;

public static class NewStorageExtensions
{
    /// <summary>
    /// Casts the status type and the category, protocol and vendor types to int because the message
    /// stores them as integers. The nested StorageStatus and StorageType objects are newly created.
    /// </summary>
    public static StorageMessage ToStorageMessage(this NewStorage newStorage) =>
        new()
        {
            Id = newStorage.Id,
            Name = newStorage.Name,
            StorageFunctionality = newStorage.StorageFunctionality,
            StorageStatus = new StorageStatus
            {
                Message = newStorage.StorageStatus.Message,
                StatusType = (int)newStorage.StorageStatus.StatusType
            },
            Source = newStorage.Source,
            StorageType = new StorageType
            {
                Name = newStorage.StorageType.Name,
                CategoryType = (int)newStorage.StorageType.CategoryType,
                ProtocolType = (int)newStorage.StorageType.ProtocolType,
                VendorType = (int)newStorage.StorageType.VendorType
            },
            AccountId = newStorage.AccountId,
            GroupId = newStorage.GroupId
        };
    
    /// <summary>
    /// The copy gets a new StorageType object, but its StorageStatus is the same instance as the
    /// source's, so changing one message's status affects the other.
    /// </summary>
    public static StorageMessage CopyWithDifferentCredentials(this StorageMessage storageMessage) =>
        new()
        {
            Id = storageMessage.Id,
            Name = storageMessage.Name,
            StorageFunctionality = storageMessage.StorageFunctionality,
            StorageStatus = storageMessage.StorageStatus,
            Source = storageMessage.Source,
            StorageType = new StorageType
            {
                Name = storageMessage.StorageType.Name,
                CategoryType = storageMessage.StorageType.CategoryType,
                ProtocolType = storageMessage.StorageType.ProtocolType,
                VendorType = storageMessage.StorageType.VendorType
            },
            AccountId = storageMessage.AccountId,
            GroupId = storageMessage.GroupId
        };
}
