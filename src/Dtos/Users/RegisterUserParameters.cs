/*
 * Carries the four strings needed to register a user; the required modifier makes a caller set
 * each one when creating it.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Users;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public record RegisterUserParameters
{
    public required string FullName { get; init; }
    public required string UserName { get; init; }
    public required string Password { get; init; }
    public required string Email { get; init; }
}
