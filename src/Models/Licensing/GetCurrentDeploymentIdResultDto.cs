/*
 * Returns the current deployment id or an error. Only Result is required, so the id and the
 * message may each be null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Models.Licensing;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public sealed record GetCurrentDeploymentIdResultDto
{
    public enum ResultType
    {
        Success,
        Error,
    }

    public required ResultType Result { get; init; }

    /// <summary>
    /// With System.Text.Json, a null id is left out of the output instead of being written as null,
    /// so a reply without an id has no such field.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? CurrentDeploymentId { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ResponseMessage { get; init; }
}
