using System.Text.Json.Serialization;

namespace Mddso.Common.Models;

/// <summary>
/// An action a workflow takes on a scan's outcome. Stored as JSON with a "$type" discriminator
/// naming the concrete kind (for example "JiraRemediation").
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "$type", UnknownDerivedTypeHandling = JsonUnknownDerivedTypeHandling.FailSerialization)]
[JsonDerivedType(typeof(EmailRemediation), nameof(EmailRemediation))]
[JsonDerivedType(typeof(TeamsRemediation), nameof(TeamsRemediation))]
[JsonDerivedType(typeof(CopyRemediation), nameof(CopyRemediation))]
[JsonDerivedType(typeof(SoftDeleteRemediation), nameof(SoftDeleteRemediation))]
[JsonDerivedType(typeof(PackageDeleteRemediation), nameof(PackageDeleteRemediation))]
[JsonDerivedType(typeof(JiraRemediation), nameof(JiraRemediation))]
[JsonDerivedType(typeof(CrossDomainTransferRemediation), nameof(CrossDomainTransferRemediation))]
public abstract class Remediation
{
    public bool IsEnabled { get; set; }
}
