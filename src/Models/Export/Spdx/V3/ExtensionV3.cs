namespace Jalridex.Mddso.Api.Models.Export.Spdx.V3;

/// <summary>
/// An SPDX 3 extension: extra properties of an element outside the standard profiles, as
/// name/value pairs.
/// </summary>
public record ExtensionV3
{
    public Dictionary<string, string> Properties { get; init; } = [];
}
