/*
 * Describes a streamed source-code bundle by its repository name, its reference and an optional
 * organization.
 */
namespace Jalridex.Mddso.Api.Models.CrossDomain;

public sealed record SourcecodeBundleAdditionalInfo : StreamFileAdditionalInfo
{
    public required string RepositoryName { get; init; }

    public required string Reference { get; init; }

    public string? Organization { get; init; }
}
