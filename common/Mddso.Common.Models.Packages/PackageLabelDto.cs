namespace Mddso.Common.Models.Packages;

/// <summary>
/// A package label as the API returns it.
/// </summary>
public class PackageLabelDto
{
    public required string Key { get; init; }

    public string? Value { get; init; }

    public string? ValueType { get; init; }

    public static PackageLabelDto FromModel(PackageLabel label) => new()
    {
        Key = label.Key,
        Value = label.Value,
        ValueType = label.ValueType
    };
}
