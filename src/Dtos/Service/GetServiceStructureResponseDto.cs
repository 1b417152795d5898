/*
 * Returns a service's name and vendor type with an optional JSON tree describing its storage
 * structure.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Nodes;
using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Dtos.Service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record GetServiceStructureResponseDto
{
    public required string Name { get; init; }

    public required VendorType VendorType { get; init; }

    /// <summary>
    /// Null when no structure is supplied.
    /// </summary>
    public JsonNode? StorageStructure { get; init; }
}
