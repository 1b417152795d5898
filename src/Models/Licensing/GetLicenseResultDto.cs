/*
 * Wraps a licence lookup: Result says whether it succeeded, found nothing or failed, and the
 * optional License and ResponseMessage carry the details.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Models.Licensing;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public sealed record GetLicenseResultDto
{
    public enum ResultType
    {
        Success,
        NotFound,
        Error,
    }

    public required ResultType Result { get; init; }

    /// <summary>
    /// When null, this property is left out of System.Text.Json output rather than written as null,
    /// and the same holds for ResponseMessage.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public LicenseDto? License { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ResponseMessage { get; init; }
}
