using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.ScanPool;

/// <summary>
/// Update Scan Pool DTO
/// <example>
///	{
///		"name": "Pool 1"
///	}
/// </example>
/// </summary>
/// <param name="Name">Pool name</param>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record UpdateScanPoolDto
{
    /// <summary>
    /// Pool name
    /// </summary>
    public required string Name { get; init; }
}
