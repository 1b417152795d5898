/*
 * Request messages for adding, updating and deleting storages; each extends
 * EventBusInternalLogMessage and carries a storage id, a StorageInformation payload, or both.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using Mddso.Common.Events.Discovery;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.Storage;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class AddStorageEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// The required keyword is checked by the compiler at object creation, while [Required] serves
    /// DataAnnotations validation of a null value.
    /// </summary>
    [Required] public required StorageInformation StorageInformation { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class DeleteStorageEvent : EventBusInternalLogMessage
{
    public required string StorageId { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class UpdateStorageEvent : EventBusInternalLogMessage
{
    public required string StorageId { get; init; }
    public required StorageInformation StorageInformation { get; init; }
}
