/*
 * Risk score breakdown for JSON output, with each property's key fixed by JsonPropertyName.
 * FromModel builds it from a RiskBreakdown model.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using Mddso.Common.Models;
using jalridex.mdss.core.infrastructure;
using Jalridex.Mddso.Api.Dtos.Packages;

namespace Jalridex.Mddso.Api.Dtos.Scan;

public record RiskBreakdownDto
{
    [JsonPropertyName("floor")]
    public required int Floor { get; init; }

    [JsonPropertyName("floorReason")]
    public required string FloorReason { get; init; }

    [JsonPropertyName("extras")]
    public required IReadOnlyDictionary<string, decimal> Extras { get; init; }

    [JsonPropertyName("finalScore")]
    public required int FinalScore { get; init; }

    /// <summary>
    /// Copies the four values one by one without computing anything, so FinalScore is used as
    /// stored and is not rebuilt from Floor and Extras.
    /// </summary>
    public static RiskBreakdownDto FromModel(RiskBreakdown breakdown) =>
        new()
        {
            Floor = breakdown.Floor,
            FloorReason = breakdown.FloorReason,
            Extras = breakdown.Extras,
            FinalScore = breakdown.FinalScore
        };
}
