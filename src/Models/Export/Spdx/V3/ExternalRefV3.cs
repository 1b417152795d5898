namespace Jalridex.Mddso.Api.Models.Export.Spdx.V3;

/// <summary>
/// A reference from an element to a resource outside the document (e.g. its documentation).
/// </summary>
public record ExternalRefV3
{
    public string Type => "ExternalRef";

    public string? ExternalRefType { get; init; }

    public List<string>? Locator { get; init; }

    public string? Comment { get; init; }
}
