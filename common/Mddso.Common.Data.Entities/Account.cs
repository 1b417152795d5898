using Mddso.Common.Models;

namespace Mddso.Common.Data.Entities;

/// <summary>
/// An account (a credential set shared by one or more storages), table <c>accounts</c>. The accounts
/// service writes it; the gateway only reads it. Credentials is the JSON text of the protocol's
/// credentials message.
/// </summary>
public class Account
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public string Name { get; set; } = string.Empty;

    public string? Description { get; set; }

    public string? Credentials { get; set; }

    public ProtocolType ProtocolType { get; set; }

    public int? VendorType { get; set; }

    public bool AutoDiscovery { get; set; }

    public List<string> StorageIds { get; set; } = [];

    public string? GroupId { get; set; }

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    public DateTime? UpdatedAt { get; set; }
}
