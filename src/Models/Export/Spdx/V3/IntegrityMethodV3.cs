namespace Jalridex.Mddso.Api.Models.Export.Spdx.V3;

/// <summary>
/// A way to verify an element's content: a hash of the given algorithm.
/// </summary>
public record IntegrityMethodV3
{
    public string Type => "Hash";

    /// <summary>
    /// Hash algorithm, e.g. "sha256".
    /// </summary>
    public required string Algorithm { get; init; }

    public required string HashValue { get; init; }
}
