namespace Mddso.Common.Data.Entities;

/// <summary>
/// One deployment-wide setting (table <c>settings</c>), looked up by its unique name; see
/// <see cref="SettingNames"/>.
/// </summary>
public class Setting
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public string Name { get; set; } = string.Empty;

    public string? Value { get; set; }

    public DateTime LastUpdated { get; set; } = DateTime.UtcNow;
}
