/*
 * Data holder for a Jira project's id and name, both required at initialization.
 */
using System.Diagnostics.CodeAnalysis;
namespace Jalridex.Mddso.Api.Models;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public class JiraProject
{
    public required string Id { get; init; }
    public required string Name { get; init; }
}
