/*
 * Carries the key for online activation, and validation rejects a missing or blank key with the
 * message given.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Models.Licensing;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public sealed record OnlineActivationDto
{
    /// <summary>
    /// With AllowEmptyStrings false, an empty or whitespace-only string fails Required just as null
    /// does.
    /// </summary>
    [Required(ErrorMessage = "Activation key cannot be missing", AllowEmptyStrings = false)]
    public required string Key { get; init; }
}
