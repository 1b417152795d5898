namespace Jalridex.Mddso.Api.Models.Export.Spdx.V3;

/// <summary>
/// An SPDX 3 relationship from one element to one or more others (e.g. dependsOn).
/// </summary>
public record RelationshipV3 : SbomElementV3
{
    /// <summary>
    /// SPDX id of the source element.
    /// </summary>
    public required string From { get; init; }

    /// <summary>
    /// SPDX ids (or licence links) of the targets; more can be added to an existing relationship.
    /// </summary>
    public required List<string> To { get; init; }

    public required SpdxRelationshipTypeV3 RelationshipType { get; init; }
}
