/*
 * Flattens a PdfPackage into one CSV row and supplies the static formatters that CsvAllPackage
 * also calls for its vulnerability, license and hash columns. Each formatter returns string.Empty
 * for null or empty input. Otherwise it writes one entry per item and joins the entries with "; ",
 * so a single cell holds the whole list.
 */
using Mddso.Common.Models;
using Mddso.Common.Models.Packages;
using Jalridex.Mddso.Api.Models.Generation.PDF;
using System.Text;

namespace Jalridex.Mddso.Api.Models.Export.Csv;

public class CsvPackage {
    public required string PackageName { get; init; }

    public required string Version { get; init; }

    public required string Supplier { get; init; }

    public DateTime? ReleaseDate { get; init; }

    public string? Uid { get; init; }

    public string? PackageType { get; init; }

    public required string Vulnerabilities { get; init; }

    public required string AllowedLicenses { get; init; }

    public required string BlockedLicenses { get; init; }

    public required string Hashes { get; init; }

    public required string CustomLabels { get; init; }

    /// <summary>
    /// All fields come from the wrapped Package except CustomLabels, which joins the PdfPackage's
    /// own label strings with "; " and yields string.Empty when that list is null.
    /// </summary>
    public static CsvPackage FromPdfPackage(PdfPackage pdfPackage) {
        return new CsvPackage {
            PackageName = pdfPackage.Package.Name,
            Uid = pdfPackage.Package.Uid,
            Version = pdfPackage.Package.Version ?? string.Empty,
            Supplier = pdfPackage.Package.SupplierName ?? string.Empty,
            ReleaseDate = pdfPackage.Package.ReleaseDate,
            PackageType = pdfPackage.Package.PackageType,
            Vulnerabilities = JoinVulnerabilities(pdfPackage.Package.Vulnerabilities),
            AllowedLicenses = FormatLicenses(pdfPackage.Package.Licenses?.Allowed),
            BlockedLicenses = FormatLicenses(pdfPackage.Package.Licenses?.Blocked),
            Hashes = JoinHashes(pdfPackage.Package.Hashes),
            CustomLabels = string.Join("; ", pdfPackage.CustomLabels ?? new List<string>())
        };
    }

    public static string JoinVulnerabilities(IEnumerable<Cve>? vulnerabilities) {
        if (vulnerabilities is null || !vulnerabilities.Any())
            return string.Empty;

        var sb = new StringBuilder();
        // The separator is written only once something is in the builder. Every entry adds at
        // least " (Severity)", so each entry after the first is preceded by "; ".
        foreach (var vuln in vulnerabilities) {
            if (sb.Length > 0) sb.Append("; ");
            AppendVulnerability(sb, vuln);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Optional parts are appended only when present, in a fixed order. For Id X, severity High,
    /// FixedVersion 1.2 and one CWE 79, the text is "X (High) [Fixed: 1.2] [CWE: 79]".
    /// </summary>
    private static void AppendVulnerability(StringBuilder sb, Cve vuln) {
        sb.Append(vuln.Id);
        sb.Append($" ({vuln.Severity})");

        if (!string.IsNullOrEmpty(vuln.FixedVersion))
            sb.Append($" [Fixed: {vuln.FixedVersion}]");

        if (vuln.Cwes is not null && vuln.Cwes.Any())
            sb.Append($" [CWE: {string.Join(", ", vuln.Cwes)}]");

        if (vuln.Aliases is not null && vuln.Aliases.Count > 0)
            sb.Append($" [Aliases: {string.Join(", ", vuln.Aliases)}]");

        // F5 rounds the score to five decimals, so 0.1234567 becomes 0.12346. P2 multiplies the
        // percentile by 100 and shows two decimals using the current culture's percent format.
        if (vuln.Epss is not null)
            sb.Append($" [EPSS: {vuln.Epss.Score:F5} ({vuln.Epss.Percentile:P2})]");

        if (vuln.Ratings is not null && vuln.Ratings.Count > 0) {
            // A rating without a Source prints an empty name before the colon.
            var ratings = string.Join(", ", vuln.Ratings.Select(r => $"{r.Source?.Name}: {r.Score} ({r.Severity}, {r.Method})"));
            sb.Append($" [Ratings: {ratings}]");
        }
    }

    public static string FormatLicenses(IEnumerable<LicenseInfo>? licenses) {
        if (licenses is null || !licenses.Any())
            return string.Empty;

        var sb = new StringBuilder();
        // Each license reads "Id - Url - Category: c" followed by any usage-restriction lists. If
        // the first license adds nothing (an empty Id and no extras), the next license gets no
        // leading separator.
        foreach (var lic in licenses) {
            if (sb.Length > 0) sb.Append("; ");
            sb.Append(lic.Id);
            if (!string.IsNullOrEmpty(lic.Url)) sb.Append($" - {lic.Url}");
            if (!string.IsNullOrEmpty(lic.Category)) sb.Append($" - Category: {lic.Category}");
            if (lic.UsageRestriction is not null) {
                if (lic.UsageRestriction.Permissions is not null && lic.UsageRestriction.Permissions.Any())
                    sb.Append($" [Permissions: {string.Join(", ", lic.UsageRestriction.Permissions)}]");
                if (lic.UsageRestriction.Conditions is not null && lic.UsageRestriction.Conditions.Any())
                    sb.Append($" [Conditions: {string.Join(", ", lic.UsageRestriction.Conditions)}]");
                if (lic.UsageRestriction.Limitations is not null && lic.UsageRestriction.Limitations.Any())
                    sb.Append($" [Limitations: {string.Join(", ", lic.UsageRestriction.Limitations)}]");
            }
        }
        return sb.ToString();
    }

    public static string JoinHashes(IEnumerable<Hash>? hashes) {
        if (hashes is null || !hashes.Any())
            return string.Empty;
        // Each hash is written as "FileName:Sha256".
        return string.Join("; ", hashes.Select(h => $"{h.FileName}:{h.Sha256}"));
    }
}
