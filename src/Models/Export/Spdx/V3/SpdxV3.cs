using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.Options;
using MongoDB.Bson.Serialization.Serializers;
using Mddso.Common.Classes;
using Jalridex.Mddso.Api.Models.Export.Cyclonedx;

namespace Jalridex.Mddso.Api.Models.Export.Spdx.V3;

[JsonDerivedType(typeof(SpdxExportV3))]
public abstract record SpdxExport()
{
}

public record SpdxExportV3() : SpdxExport
{
    [JsonPropertyName("@context")]
    public string Context { get { return CommonEnvironmentVariables.SpdxV3ContextUrl; } }

    [JsonPropertyName("@graph")]
    public required List<ElementV3> Elements { get; init; }

}

[JsonDerivedType(typeof(SpdxDocumentV3))]
[JsonDerivedType(typeof(SbomV3))]
[JsonDerivedType(typeof(PackageV3))]
[JsonDerivedType(typeof(VulnerabilityV3))]
[JsonDerivedType(typeof(CustomLicenseV3))]
[JsonDerivedType(typeof(LicenseExpressionV3))]
[JsonDerivedType(typeof(SimpleLicensingTextV3))]
[JsonDerivedType(typeof(AgentV3))]
[JsonDerivedType(typeof(PersonV3))]
[JsonDerivedType(typeof(ToolV3))]
[JsonDerivedType(typeof(RelationshipV3))]
[JsonDerivedType(typeof(CreationInfoV3))]
public abstract record ElementV3()
{
    /// <summary>
    /// Built from the runtime class name by removing every "V3", so PackageV3 yields "Package"; a
    /// name with "V3" elsewhere would lose that part too.
    /// </summary>
    public virtual string Type { get { return GetType().Name.Replace("V3", ""); } }


}

public abstract record SbomElementV3() : ElementV3
{
    /// <summary>
    /// Unlike the other members, this has a public setter, so it can be assigned after the object
    /// is built.
    /// </summary>
    public string? CreationInfo { get; set; }

    public required string SpdxId { get; init; }

    public string? Comment { get; init; }

    public string? Description { get; init; }

    public List<ExtensionV3>? Extension { get; init; }

    public List<ExternalIdentifierV3>? ExternalIdentifier { get; init; }

    public List<ExternalRefV3>? ExternalRef { get; init; }

    public string? Name { get; init; }

    public string? Summary { get; init; }

    public List<IntegrityMethodV3>? VerifiedUsing { get; init; }
}
public record SpdxDocumentV3() : SbomElementV3
{
    public override string Type { get { return "SpdxDocument"; } }

    public required List<string> Element { get; init; }

    public required List<string> RootElement { get; init; }

    public string? DataLicense { get; init; }

    public List<NamespaceMapV3>? NamespaceMap { get; init; }

    /// <summary>
    /// The private init stops object initializers outside the record from replacing these three
    /// profiles, so each document declares them.
    /// </summary>
    public List<string> ProfileConformance { get; private init; } = ["lite", "software", "security"];
}
