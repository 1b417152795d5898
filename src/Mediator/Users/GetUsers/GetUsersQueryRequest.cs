using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Users.GetUsers;

public record GetUsersQueryRequest : IRequest<GetUsersQueryResponse>
{
    /// <summary>
    /// The global prefix is needed: inside Jalridex.Mddso, a bare Mddso would bind to
    /// Jalridex.Mddso, not the root Mddso namespace.
    /// </summary>
    public required global::Mddso.Common.Models.Users.UsersQueryType Type { get; init; }

    /// <summary>
    /// Number of records to skip.
    /// </summary>
    /// <example>0</example>
    public int? StartIndex { get; init; } 

    /// <summary>
    /// Number of records to return.
    /// </summary>
    /// <example>100</example>
    public int? Count { get; init; } 

    /// <summary>
    /// The search term. This should be the display name prefix. E.g. given name "John Doe", the search term could be "John".
    /// </summary>
    /// <example>No Example Value</example>
    public string? SearchTerm { get; init; }
}
