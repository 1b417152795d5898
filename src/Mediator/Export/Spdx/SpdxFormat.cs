namespace Jalridex.Mddso.Api.Mediator.Export.Spdx
{
    /// <summary>
    /// Represents the SPDX format to use for SBOM export
    /// </summary>
    public enum SpdxFormat
    {
        /// <summary>
        /// SPDX Tag-Value format - plain text key-value pairs
        /// </summary>
        TagValue,

        /// <summary>
        /// SPDX JSON format - JSON-compatible structure
        /// </summary>
        Json,

        /// <summary>
        /// SPDX YAML format - YAML-compatible structure
        /// </summary>
        Yaml,

        /// <summary>
        /// SPDX XML format - XML-compatible structure
        /// </summary>
        Xml
    }
}
