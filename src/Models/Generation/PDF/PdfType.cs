namespace Jalridex.Mddso.Api.Models.Generation.PDF
{
    /// <summary>
    /// Represents the type of PDF document to export.
    /// </summary>
    public enum PdfType
    {
        /// <summary>
        /// Export all scans data.
        /// </summary>
        AllScans = 0,

        /// <summary>
        /// Export overview data.
        /// </summary>
        Overview = 1,

        /// <summary>
        /// Export Software Bill of Materials (SBOM) data.
        /// </summary>
        Sbom = 2
    }
}
