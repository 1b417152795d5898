using System.Diagnostics.CodeAnalysis;
using Mddso.Common.Models.Users;

namespace Jalridex.Mddso.Api.Models.Users;

/// <summary>
/// Query options for the users endpoint; every field is nullable, so an omitted value reaches the
/// handler as null rather than zero.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = $"We do not have unit tests for Dtos")]
public class UsersQueryOptions
{
    /// <summary>
    /// The type of the request.
    /// </summary>
    public UsersQueryType? Type { get; init; }

    /// <summary>
    /// Used for pagination. The index of the first result to retrieve.
    /// </summary>
    public int? StartIndex { get; init; }

    /// <summary>
    /// Used for pagination. The maximum number of results to retrieve in a page.
    /// </summary>
    public int? Count { get; init; }

    /// <summary>
    /// A term to search for among all the user names.
    /// </summary>
    public string? SearchTerm { get; init; }
}
