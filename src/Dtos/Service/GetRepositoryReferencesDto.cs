/*
 * Carries a service id and repository id with that repository's default reference and its
 * reference list; TotalReferences is optional and may be omitted.
 */
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;

namespace Jalridex.Mddso.Api.Dtos.Service;

[Serializable]
public class GetRepositoryReferencesDto
{
    /// <summary>
    /// The Required attribute supplies this message when model validation fails, while the required
    /// modifier makes every object initializer set the property.
    /// </summary>
    [Required(ErrorMessage = "The 'ServiceId' property is required and should be provided")]
    public required string ServiceId { get; init; }

    [Required(ErrorMessage = "The 'RepositoryId' property is required and should be provided")]
    public required string RepositoryId { get; init; }

    public required string DefaultReference { get; init; }

    public required IEnumerable<string> References { get; init; }

    public uint? TotalReferences { get; init; }
}
