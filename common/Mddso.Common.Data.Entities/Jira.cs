namespace Mddso.Common.Data.Entities;

/// <summary>
/// A Jira connection (table <c>jira</c>). Two connections are equal when they point at the same
/// base and product addresses with the same user name (addresses compared without a trailing '/'
/// and ignoring case).
/// </summary>
public class Jira
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public string Name { get; set; } = string.Empty;

    public string Username { get; set; } = string.Empty;

    public string ApiKey { get; set; } = string.Empty;

    public string BaseAddress { get; set; } = string.Empty;

    public string ProductAddress { get; set; } = string.Empty;

    public string? TenantId { get; set; }

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    public DateTime LastUpdated { get; set; } = DateTime.UtcNow;

    public override bool Equals(object? obj) =>
        obj is Jira other
        && SameAddress(BaseAddress, other.BaseAddress)
        && SameAddress(ProductAddress, other.ProductAddress)
        && string.Equals(Username, other.Username, StringComparison.OrdinalIgnoreCase);

    public override int GetHashCode() =>
        HashCode.Combine(Normalize(BaseAddress), Normalize(ProductAddress), Username?.ToUpperInvariant());

    private static bool SameAddress(string? a, string? b) => Normalize(a) == Normalize(b);

    private static string Normalize(string? address) => (address ?? string.Empty).Trim().TrimEnd('/').ToUpperInvariant();
}
