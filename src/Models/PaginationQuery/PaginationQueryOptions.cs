using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Models.PaginationQuery;

/// <summary>
/// Paging can go by Page and PageSize or by an AQL Cursor; ushort keeps both page values between 0
/// and 65535.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = $"We do not have unit tests for Dtos")]
public class PaginationQueryOptions
{
    /// <summary>
    /// The page of results to return.
    /// </summary>
    public ushort? Page { get; init; }

    /// <summary>
    /// The maximum number of results to return per page.
    /// </summary>
    public ushort? PageSize { get; init; }

    /// <summary>
    /// Specifies a filter condition using the JFrog's Artifactory Query Language (AQL).
    /// </summary>
    public string? FilterValue { get; init; }

    /// <summary>
    /// Enables pagination for AQL results using a cursor.
    /// </summary>
    public string? Cursor { get; init; }

    /// <summary>
    /// Used to filter the resources by name, maximum allowed length is 256 characters.
    /// </summary>
    [StringLength(Constants.ValidationConstants.MaxSearchLength)]
    public string? Search { get; init; }
}
