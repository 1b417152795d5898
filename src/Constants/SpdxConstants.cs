using System;

namespace Jalridex.Mddso.Api.Constants
{
    /// <summary>
    /// Application constants for SPDX SBOM generation
    /// </summary>
    public static class SpdxConstants
    {
        #region SPDX Metadata Constants

        /// <summary>
        /// SPDX namespace prefix for CreationInfo
        /// </summary>
        public const string SpdxNamespace = "mdssc";

        /// <summary>
        /// SPDX version used in renderer
        /// </summary>
        public const string SpdxVersion3_0 = "3.0.1";

        /// <summary>
        /// Tool name for MDSSC SPDX documents
        /// </summary>
        public const string MdsscToolName = "MetaDefender Software Supply Chain SPDX® Generator";

        /// <summary>
        /// Tool description for MDSSC SPDX documents
        /// </summary>
        public const string MdsscToolDescription = "MetaDefender Software Supply Chain tool for generating SPDX® Software Bill of Materials (SBOM) documents";

        #endregion

        #region Unknown/Default Values

        /// <summary>
        /// SPDX "NOASSERTION" value for unknown information
        /// </summary>
        public const string NoAssertion = "NOASSERTION";

        /// <summary>
        /// Default package URL when generation fails
        /// </summary>
        public const string UnknownPackageUrl = "pkg:generic/unknown";

        /// <summary>
        /// Default supplier name for unknown vendors
        /// </summary>
        public const string UnknownSupplier = "Unknown Supplier";

        /// <summary>
        /// Default license text for components without license info
        /// </summary>
        public const string UnknownLicenseText = "License text could not be determined";

        /// <summary>
        /// Default license name for invalid licenses
        /// </summary>
        public const string UnknownLicenseName = "Unknown License";

        /// <summary>
        /// Default license comment for invalid licenses
        /// </summary>
        public const string UnknownLicenseComment = "License information is not available";

        /// <summary>
        /// Default license description for unlisted licenses
        /// </summary>
        public const string UnknownLicenseDescription = "The license for this component could not be identified";

        #endregion

        #region URL Constants

        /// <summary>
        /// Base URL for NVD vulnerability details
        /// </summary>
        private const string NvdBaseUrl = "https://nvd.nist.gov/vuln/detail/";

        /// <summary>
        /// Base URL for GitHub Security Advisories
        /// </summary>
        private const string GitHubAdvisoriesBaseUrl = "https://github.com/advisories/";

        /// <summary>
        /// Base URL for CWE (Common Weakness Enumeration) definitions
        /// </summary>
        private const string CweBaseUrl = "https://cwe.mitre.org/data/definitions/";

        /// <summary>
        /// CWE URL suffix
        /// </summary>
        private const string CweUrlSuffix = ".html";

        /// <summary>
        /// Base URL for SPDX license list
        /// </summary>
        private const string SpdxLicenseBaseUrl = "https://spdx.org/licenses/";

        /// <summary>
        /// CVE identifier prefix
        /// </summary>
        private const string CvePrefix = "CVE";

        /// <summary>
        /// GitHub Security Advisory prefix
        /// </summary>
        private const string GhsaPrefix = "GHSA";

        /// <summary>
        /// Create a link to the vulnerability details on NVD.
        /// </summary>
        public static string? CveLink(string cveName)
        {
            if (String.IsNullOrWhiteSpace(cveName))
            {
                return null;
            }

            // Matching ignores case, so "cve-…" also links to NVD. The name is appended exactly as
            // given, with no trimming or encoding, so surrounding spaces or odd characters end up
            // in the URL.
            if (cveName.StartsWith(CvePrefix, StringComparison.OrdinalIgnoreCase))
            {
                return NvdBaseUrl + cveName;
            }

            // GitHub advisory ids go to the GitHub advisory page instead of NVD. A name cannot
            // start with both prefixes, so the order of these two checks does not change the
            // result.
            if (cveName.StartsWith(GhsaPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return GitHubAdvisoriesBaseUrl + cveName;
            }

            // Any other identifier scheme gets no link, so callers must accept null here as well
            // as for blank input.
            return null;
        }

        public static string? CweLink(string? cwe)
        {
            if (String.IsNullOrWhiteSpace(cwe))
            {
                return null;
            }

            return CweBaseUrl + cwe + CweUrlSuffix;
        }

        public static string LicenseLink(string licenseId)
        {
            // There is no blank check here. A null or empty id concatenates as empty and yields
            // the bare license list URL. The id is neither validated nor encoded.
            return SpdxLicenseBaseUrl + licenseId;
        }

        #endregion
    }
}
