using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using Jalridex.Mddso.Api.Dtos.ScanInstance;
using Jalridex.Mddso.Api.Dtos.ScanPool.Type;

namespace Jalridex.Mddso.Api.Dtos.ScanPool;

/// <summary>
/// Scan Pool DTO
/// <example>
///	{
///		"id": "u2s8a34fe49f4233dq774cc9",
///		"name": "Pool 1",
///		"scanPoolType": "Public",
///		"isDefault": false,
///		"scanInstances": []
///	}
/// </example>
/// </summary>
/// <param name="Id">Unique identifier of the scan pool</param>
/// <param name="Name">Pool name</param>
/// <param name="ScanPoolType">The type of scan pool</param>
/// <param name="IsDefault">Indicates whether this pool is the default pool</param>
/// <param name="ScanInstances">List of associated scan instances</param>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record ScanPoolDto
{
    /// <summary>
    /// Unique ID of scan pool
    /// </summary>
    public required string Id { get; init; }

    /// <summary>
    /// Pool name
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// The type of scan pool
    /// </summary>
    [EnumDataType(typeof(ScanPoolTypeDto))]
    public required ScanPoolTypeDto ScanPoolType { get; init; }

    /// <summary>
    /// Indicates whether this pool is the default pool
    /// </summary>
    public bool IsDefault { get; init; } = false;

    /// <summary>
    /// List of associated scan instances
    /// </summary>
    public required IEnumerable<ScanInstanceDto> ScanInstances { get; init; }
}
