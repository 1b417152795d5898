using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using Jalridex.Mddso.Api.Dtos.ScanPool.Type;

namespace Jalridex.Mddso.Api.Dtos.ScanPool;

/// <summary>
/// Scan Pool DTO
/// <example>
///	{
///		"name": "Pool 1",
///		"scanPoolType": "Public"
///	}
/// </example>
/// </summary>
/// <param name="Name">Pool name</param>
/// <param name="ScanPoolType">The type of scan pool</param>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record AddScanPoolDto
{
    /// <summary>
    /// Pool name
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// The type of scan pool
    /// </summary>
    [EnumDataType(typeof(ScanPoolTypeDto))]
    public required ScanPoolTypeDto ScanPoolType { get; init; }
}
