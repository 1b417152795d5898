using Mddso.Common.Models;

namespace Mddso.Common.Events;

/// <summary>
/// Type of a storage inside a discovery message.
/// </summary>
[Serializable]
public sealed class StorageTypeMessage
{
    public ProtocolType ProtocolType { get; init; }
}
