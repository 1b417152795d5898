/*
 * Holds a nullable sequence of user DTOs and a nullable overall count.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Users;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public class EnumerateUsersDto
{
    public IEnumerable<UserDto>? Entries { get; init; }
    public long? TotalCount { get; init; }
}
