namespace Mddso.Common.Models.Packages;

/// <summary>
/// A user-defined key/value label on a package. ValueType names how Value is to be read (for example "string").
/// </summary>
public class PackageLabel
{
    public string Key { get; set; } = string.Empty;

    public string? Value { get; set; }

    public string? ValueType { get; set; }
}
