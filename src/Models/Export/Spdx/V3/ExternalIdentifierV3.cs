namespace Jalridex.Mddso.Api.Models.Export.Spdx.V3;

/// <summary>
/// An identifier of an element in another system (package manager, CVE, CWE, ...), with where to
/// look it up.
/// </summary>
public record ExternalIdentifierV3
{
    public string Type => "ExternalIdentifier";

    public required ExternalIdentifierTypeV3 ExternalIdentifierType { get; init; }

    public required string Identifier { get; init; }

    /// <summary>
    /// Addresses where the identifier can be looked up.
    /// </summary>
    public List<string>? IdentifierLocator { get; init; }

    public string? Comment { get; init; }
}
