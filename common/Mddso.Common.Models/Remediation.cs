// Minimal version written by the models2 helper (data3 owns this type): only the base the remediation
// kinds below derive from. Keep the owner's version when merging.
using System.Text.Json.Serialization;

namespace Mddso.Common.Models;

/// <summary>
/// An action a workflow runs on a scanned item. Stored as JSON with a "$type" discriminator naming the kind.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "$type")]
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
