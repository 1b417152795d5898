/*
 * Immutable record carrying an Id and its ScanId; initializers must set both.
 */
namespace Jalridex.Mddso.Api.Repositories;

public sealed record StuckFileProjection
{
    public required string Id { get; init; }
    public required string ScanId { get; init; }
}
