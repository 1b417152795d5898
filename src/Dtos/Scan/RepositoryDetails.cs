/*
 * Describes one repository to scan, the connection that reaches it and that connection's protocol.
 * The connection fields can be reassigned after creation, while the repository fields are
 * init-only.
 */
using System.Diagnostics.CodeAnalysis;
using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Dtos.Scan;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public class RepositoryDetails
{
    public required string ConnectionId { get; set; }
    public required string ConnectionName { get; set; }
    public required ProtocolType ProtocolType { get; set; }
    public required string RepositoryId { get; init; }
    public required string RepositoryName { get; init; }
    public required string RepositoryReference { get; init; }
    public string? RepositoryMetadata { get; init; }
}
