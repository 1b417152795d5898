namespace Jalridex.Mddso.Api.Mediator.Export.Spdx
{
    /// <summary>
    /// Represents the SPDX version to use for SBOM export.
    /// </summary>
    public enum SpdxVersion
    {
        /// <summary>
        /// SPDX version 2.3 specification.
        /// </summary>
        SpdxV2_3,

        /// <summary>
        /// SPDX version 3.0 specification.
        /// </summary>
        SpdxV3_0,

        /// <summary>
        /// SPDX version 4.0 specification.
        /// </summary>
        SpdxV4_0
    }
}
