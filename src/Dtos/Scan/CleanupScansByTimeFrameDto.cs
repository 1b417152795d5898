/*
 * Request record whose single member, a TimeFrame, must always be supplied.
 */
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations;
using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Dtos.Scan;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public record CleanupScansByTimeFrameDto
{
    /// <summary>
    /// Required adds a DataAnnotations validation check; the required modifier separately makes
    /// object initializers set the value.
    /// </summary>
    [Required]
    public required TimeFrame TimeFrame { get; init; }
}
