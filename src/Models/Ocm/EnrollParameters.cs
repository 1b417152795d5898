using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Models.Ocm;

/// <summary>
/// Body of the OCM enroll request.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public sealed record EnrollParameters
{
    /// <summary>
    /// Registration code issued by the OCM console.
    /// </summary>
    [Required(ErrorMessage = "Registration code cannot be missing", AllowEmptyStrings = false)]
    public required string RegCode { get; init; }

    /// <summary>
    /// Base address of the OCM console API.
    /// </summary>
    [Required(ErrorMessage = "Server API cannot be missing", AllowEmptyStrings = false)]
    public required string ServerApi { get; init; }
}
