namespace Mddso.Common.Data.Entities;

/// <summary>
/// A label key offered for every package (table <c>global_label_keys</c>, unique Name).
/// ValueType names the kind of value (checked by LabelValueValidator); Options lists allowed values.
/// </summary>
public class GlobalLabelKey
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public string Name { get; set; } = string.Empty;

    public string? Description { get; set; }

    public string? ValueType { get; set; }

    public List<string>? Options { get; set; }

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    public DateTime LastUpdated { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Time of the last edit, null until the key is first edited.
    /// </summary>
    public DateTime? Updated { get; set; }
}
