namespace Mddso.Common.Data.Entities;

/// <summary>
/// A scan pool: a named group of scan instances of one kind (table <c>scan_pools</c>), kept by the
/// workflow manager. ScanPoolType holds the name of the pool's kind (e.g. "MdCore").
/// </summary>
public class ScanPool
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public string Name { get; set; } = string.Empty;

    public string ScanPoolType { get; set; } = string.Empty;

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}
