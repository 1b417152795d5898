namespace Jalridex.Mddso.Api.Models.Export.Spdx.V3;

/// <summary>
/// Maps a short prefix used in SPDX ids to its full namespace address.
/// </summary>
public record NamespaceMapV3
{
    public required string Prefix { get; init; }

    public required string Namespace { get; init; }
}
