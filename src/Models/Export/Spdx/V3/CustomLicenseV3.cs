using System.Collections.Generic;

namespace Jalridex.Mddso.Api.Models.Export.Spdx.V3;

/// <summary>
/// The nullable bools keep "unset" distinct from false, and record equality compares SeeAlso by
/// list reference, not by its contents.
/// </summary>
public record CustomLicenseV3 : LicenseV3
{
    /// <inheritdoc />
    public override string Type
        => "simplelicensing_CustomLicense";

    /// <inheritdoc/>
    public bool? IsDeprecatedLicenseId { get; init; }

    /// <inheritdoc/>
    public bool? IsFsfLibre { get; init; }

    /// <inheritdoc/>
    public bool? IsOsiApproved { get; init; }

    /// <inheritdoc/>
    public string LicenseXml { get; init; }

    /// <inheritdoc/>
    public string? ObsoletedBy { get; init; }

    /// <inheritdoc/>
    public List<string>? SeeAlso { get; init; }

    /// <inheritdoc/>
    public string? StandardLicenseHeader { get; init; }

    /// <inheritdoc/>
    public string? StandardLicenseTemplate { get; init; }
}
