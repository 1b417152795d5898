using Mddso.Common.Models;

namespace Mddso.Common.Data.Entities;

/// <summary>
/// Marks one lowside storage as a cross-domain source (table <c>lowside_configurations</c>, one row
/// per storage). Invalid means the highside peer could not be told about the last change.
/// </summary>
public class LowsideConfiguration
{
    public string Id { get; set; } = Guid.CreateVersion7().ToString();

    public string StorageId { get; set; } = string.Empty;

    public string StorageName { get; set; } = string.Empty;

    public ProtocolType ProtocolType { get; set; }

    public bool Valid { get; set; } = true;

    public string? TenantId { get; set; }
}
