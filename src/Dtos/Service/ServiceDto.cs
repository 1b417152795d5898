/*
 * Base record with the name, JSON source, vendor and protocol fields that the add and read service
 * records inherit.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Nodes;
using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Dtos.Service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public record ServiceDto
{
    public required string Name { get; init; }

    /// <summary>
    /// Raw JSON, not a typed model.
    /// </summary>
    public required JsonNode Source { get; init; }

    public required VendorType VendorType { get; init; }

    public required ProtocolType ProtocolType { get; init; }
}
