/*
 * Serializable storage credential settings: an integer credentials type and an optional domain,
 * both set only at initialization.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Models;

[Serializable]
[ExcludeFromCodeCoverage(Justification = $"We do not have unit tests for Dtos")]
public class StorageCredentials
{
    /// <summary>
    /// Type.
    /// </summary>
    public int CredentialsType { get; init; }

    /// <summary>
    /// Domain.
    /// </summary>
    public string? Domain { get; init; }
}
