using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public record UpdateServiceDto
{
    public required string Name { get; init; }

    /// <summary>
    /// Optional; whether credentials are replaced is decided by HasNewCredentials, not by this
    /// being null.
    /// </summary>
    public string? Credentials { get; init; }

    /// <summary>
    /// Distinguishes between updating only the name and updating both the name and credentials simultaneously.
    /// <c>true</c> if both the name and credentials are to be updated; otherwise, <c>false</c>.
    /// </summary>
    public required bool HasNewCredentials { get; init; }
}
