namespace Mddso.Common.Data.Entities;

/// <summary>
/// A Microsoft Teams connection (table <c>teams</c>). WebhookUrl holds AES-encrypted Base64 text.
/// Two connections are equal when they have the same webhook URL, API key and product address.
/// </summary>
public class Teams
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public string Name { get; set; } = string.Empty;

    public string ApiKey { get; set; } = string.Empty;

    public string WebhookUrl { get; set; } = string.Empty;

    public string? ProductAddress { get; set; }

    public string? TenantId { get; set; }

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    public DateTime LastUpdated { get; set; } = DateTime.UtcNow;

    public override bool Equals(object? obj) =>
        obj is Teams other
        && string.Equals(WebhookUrl, other.WebhookUrl, StringComparison.Ordinal)
        && string.Equals(ApiKey ?? string.Empty, other.ApiKey ?? string.Empty, StringComparison.Ordinal)
        && string.Equals((ProductAddress ?? string.Empty).TrimEnd('/'), (other.ProductAddress ?? string.Empty).TrimEnd('/'),
            StringComparison.OrdinalIgnoreCase);

    public override int GetHashCode() => HashCode.Combine(WebhookUrl, ApiKey);
}
