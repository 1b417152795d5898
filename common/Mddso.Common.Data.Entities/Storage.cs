using jalridex.mdss.core.infrastructure;
using Mddso.Common.Models;

namespace Mddso.Common.Data.Entities;

/// <summary>
/// A storage (a connection to a source-code host, registry or file store), table <c>storages</c>. The
/// storage service writes it; others read it through that service. Source and StorageFunctionality are
/// JSON text.
/// </summary>
public class Storage
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public string Name { get; set; } = string.Empty;

    public string? Source { get; set; }

    public ProtocolType ProtocolType { get; set; }

    public VendorType VendorType { get; set; }

    public string? StorageFunctionality { get; set; }

    public string? AccountId { get; set; }

    public string? GroupId { get; set; }

    public string? WorkflowId { get; set; }

    public StatusType StatusType { get; set; }

    public string? StatusMessage { get; set; }

    public List<string> SupportedEventTypes { get; set; } = [];

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    public DateTime? UpdatedAt { get; set; }
}
