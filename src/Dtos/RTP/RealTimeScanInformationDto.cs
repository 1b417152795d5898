/*
 * Summarizes findings for real-time scans as counts of files, malware, secrets and blocked files.
 * Vulnerability, license and package details are optional and stay null unless a caller sets them.
 */
using System.Diagnostics.CodeAnalysis;
using Mddso.Common.Models;
using Mddso.Common.Models.CoreDtos;
using Jalridex.Mddso.Api.Models;

namespace Jalridex.Mddso.Api.Dtos.RTP
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
    public class RealTimeScanInformationDto
    {
        public int TotalFiles { get; set; }

        public int Malware { get; set; }
        public int Secret { get; set; }

        public int BlockedFiles { get; set; }

        public VulnerabilityIssuesDto? VulnerabilityIssues { get; set; }

        public LicenseInformation? Licenses { get; set; }

        public PackageInformation? Package { get; set; }
    }
}
