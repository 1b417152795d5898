namespace Jalridex.Mddso.Api.Models.Export.Spdx.V3
{
    /// <summary>
    /// Represents the types of external identifiers in SPDX version 3.
    /// </summary>
    public enum ExternalIdentifierTypeV3
    {
        /// <summary>
        /// CPE 2.2 identifier.
        /// </summary>
        cpe22,

        /// <summary>
        /// CPE 2.3 identifier.
        /// </summary>
        cpe23,

        /// <summary>
        /// Common Vulnerabilities and Exposures identifier.
        /// </summary>
        cve,

        /// <summary>
        /// Email address identifier.
        /// </summary>
        email,

        /// <summary>
        /// Git object identifier.
        /// </summary>
        gitoid,

        /// <summary>
        /// Other identifier type.
        /// </summary>
        other,

        /// <summary>
        /// Package URL identifier.
        /// </summary>
        packageUrl,

        /// <summary>
        /// Other security identifier.
        /// </summary>
        securityOther,

        /// <summary>
        /// Software Hash Identifier.
        /// </summary>
        swhid,

        /// <summary>
        /// Software Identification identifier.
        /// </summary>
        swid,

        /// <summary>
        /// URL scheme identifier.
        /// </summary>
        urlScheme,

        /// <summary>
        /// Package manager identifier.
        /// </summary>
        packageManager
    }
}
