/*
 * Builds PDF scan reports with PdfSharp and returns them as in-memory streams. Each public
 * Generate method fetches its data through the injected helper and draws branding, a date line and
 * a header naming the connection. It then calls AddSummarySection, which draws the summary tables
 * and stores in _detailedTableStartY the Y where the detail table must begin. One of three detail
 * tables follows, for scans, files or SBOM packages. Each walks a running Y cursor down the page
 * and, once the cursor reaches PackagesMaxYPosition or would cross it, draws a footer and opens a
 * continuation page with fresh graphics. Coordinates are points measured from the top-left corner,
 * except link annotations, which are flipped into bottom-based PDF page space.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc;
using Mddso.Common.Models;
using jalridex.mdss.core.infrastructure;
using Jalridex.Mddso.Api.Dtos.Pdf;
using Jalridex.Mddso.Api.Generation.Helpers;
using Jalridex.Mddso.Api.Helpers.Generation;
using Jalridex.Mddso.Api.Models.Generation.PDF;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Annotations;

namespace Jalridex.Mddso.Api.Generation;

/// <summary>
/// Each instance holds one set of fonts and one detail-table start position. Every
/// AddSummarySection call rewrites that position, and the detail table drawn right after it reads
/// it.
/// </summary>
public class PdfBuilder : IPdfBuilder
{
    /// <summary>
    /// Used both to fetch report data and, through MeasureTextHeight, to size cells whose text
    /// wraps.
    /// </summary>
    private IPdfBuilderHelper _pdfBuilderHelper;

    /// <summary>
    /// Evaluated once when the type is initialized, so the footer year is the UTC year at that
    /// moment, not at each generation.
    /// </summary>
    private static readonly int Year = DateTime.UtcNow.Year;
    private static readonly string FooterText1 = $"© {Year} JALRIDEX, Inc. All rights reserved. JALRIDEX®, MetaDefender®, MetaAccess, Trust No File, Trust No Device,";
    private const string FooterText2 = "and the JALRIDEX logo are trademarks of JALRIDEX, Inc";

    /// <summary>
    /// ThinMargin doubles as the spacing unit. Pill padding, gaps between badges, the footer
    /// offsets (30 and 40 points above the page bottom) and the 5-point cell padding are all
    /// derived from it.
    /// </summary>
    private const double ThinMargin = 10.0;
    private const double Margin = 20.0;
    private const double MarginScansTable = 10.0;

    /// <summary>
    /// TopMargin is the Y of the name/reference line. TopMargin + 55 = 150 is where every
    /// continuation page resumes its table.
    /// </summary>
    private const double TopMargin = 95;
    private const double TableWidth = 555.0;
    /// <summary>
    /// 555 / 10 = 55.5 points. The summary uses two of these per cell (111), which is the 111 step
    /// hard-coded throughout AddSummarySection.
    /// </summary>
    private const double ColumnWidth = TableWidth / 10; // 10 columns
    private const double HeightOfTextBox = 20;
    private const double PageHeight = 830;
    /// <summary>
    /// Height of table header bands, and the minimum data row height in the scans and files tables.
    /// </summary>
    private const double RowHeight = 20;

    private const double ScanInfoTableX = 20;
    /// <summary>
    /// Anchors the branding: the logo sits at 115 - 95 = 20 and the connection name at 115 - 35 =
    /// 80.
    /// </summary>
    private const double ScanInfoTableY = 115;

    /// <summary>
    /// Factor for padding on both sides of a cell, as in width minus 2 × padding.
    /// </summary>
    private const int TwoTimesMultiplier = 2;
    private const string Roboto = "Roboto";
    private const string VulnerabilitiesLabel = "Vulnerabilities";

    /// <summary>
    /// Maps each asset to its embedded resource name. DrawJalridexBranding loads the two images by
    /// these names, so they must match the embedded resource names exactly.
    /// </summary>
    internal static readonly Dictionary<Assets, string> AssetDictionary = new Dictionary<Assets, string>
    {
        { Assets.JalridexTopImg, "Jalridex.Mddso.Api.Generation.Assets.Images.jalridex-top.png" },
        { Assets.JalridexImg, "Jalridex.Mddso.Api.Generation.Assets.Images.jalridex.png" },
        { Assets.RobotoFont, "Jalridex.Mddso.Api.Generation.Assets.Fonts.roboto.ttf" },
        { Assets.RobotoBoldFont, "Jalridex.Mddso.Api.Generation.Assets.Fonts.robotoBold.ttf" },
        { Assets.NotoSansChJpHebrewArabicFont, "Jalridex.Mddso.Api.Generation.Assets.Fonts.notoSansChJpHebrewArabic.ttf" }
    };

    /// <summary>
    /// Keys of AssetDictionary. Looking up a member that has no dictionary entry makes the indexer
    /// throw KeyNotFoundException.
    /// </summary>
    public enum Assets
    {
        JalridexTopImg,
        JalridexImg,
        RobotoFont,
        RobotoBoldFont,
        NotoSansChJpHebrewArabicFont
    }

    /// <summary>
    /// Severity palette: DarkRed, Orange, Yellow, LightYellow and Grey mark Critical, High, Medium,
    /// Low and Unknown in both the summary pills and the per-row badge boxes.
    /// </summary>
    private static readonly XColor DarkRed = XColor.FromArgb(255, 208, 3, 0);
    private static readonly XColor Orange = XColor.FromArgb(255, 237, 103, 6);
    private static readonly XColor Yellow = XColor.FromArgb(255, 245, 146, 9);
    private static readonly XColor LightYellow = XColor.FromArgb(255, 253, 189, 13);
    private static readonly XColor Grey = XColor.FromArgb(255, 188, 191, 195);
    /// <summary>
    /// LightRed colors the status text of a scan whose status is "Failed". DarkYellow colors any
    /// other failed-or-cancelled status in the scans table.
    /// </summary>
    private static readonly XColor LightRed = XColor.FromArgb(255, 179, 117, 116);
    private static readonly XColor Blue = XColor.FromArgb(255, 55, 108, 251);
    private static readonly XColor DarkYellow = XColor.FromArgb(255, 255, 193, 7);

    /// <summary>
    /// Shared static brushes for the summary pills. The per-row badge code builds new XSolidBrush
    /// instances from the colors instead.
    /// </summary>
    private static readonly XBrush CriticalBrush = new XSolidBrush(DarkRed);
    private static readonly XBrush HighBrush = new XSolidBrush(Orange);
    private static readonly XBrush MediumBrush = new XSolidBrush(Yellow);
    private static readonly XBrush LowBrush = new XSolidBrush(LightYellow);
    private static readonly XBrush UnknownBrush = new XSolidBrush(Grey);
    private static readonly XBrush LightRedBrush = new XSolidBrush(LightRed);
    private static readonly XBrush BlueBrush = new XSolidBrush(Blue);
    private static readonly XBrush DarkYellowBrush = new XSolidBrush(DarkYellow);

    /// <summary>
    /// A ladder of Roboto fonts from 6 to 12 points. _combinedFontXl is swapped in by FontUsageXl
    /// when a header contains CJK, Arabic, Hebrew or Thai characters.
    /// </summary>
    private readonly XFont _combinedFontXl;
    private readonly XFont _fontXs;
    private readonly XFont _fontXsBold;
    private readonly XFont _fontS;
    private readonly XFont _fontSBold;
    private readonly XFont _fontM;
    private readonly XFont _fontMBold;
    private readonly XFont _fontL;
    private readonly XFont _fontXl;
    private readonly XFont _fontLBold;


    private readonly XBrush _headerBrush = XBrushes.LightGray;
    private readonly XBrush _textBrush = XBrushes.Black;
    /// <summary>
    /// Y where the detail table begins. AddSummarySection must run before any detail-table method,
    /// because each of them reads this value as its starting cursor.
    /// </summary>
    private double _detailedTableStartY;

    /// <summary>
    /// Shared bottom limit for all three detail tables. Scans and files stop adding rows once the
    /// cursor reaches it, and packages check that the next block still fits above it.
    /// </summary>
    private const double PackagesMaxYPosition = 780; // Points where packages table is forced to a page break
    /// <summary>
    /// A new package starts on the current page only if at least 60 points remain above 780, i.e.
    /// the cursor is at 720 or less.
    /// </summary>
    private const double PackagesMinBlockHeight = 60; // Minimum space to remain a footer and keep the header.

    public PdfBuilder(IPdfBuilderHelper pdfBuilderHelper)
    {
        _pdfBuilderHelper = pdfBuilderHelper;
        _combinedFontXl = new XFont("NotoSansCombined", 12, XFontStyleEx.Regular);
        _fontXs = new XFont(Roboto, 6, XFontStyleEx.Regular);
        _fontXsBold = new XFont(Roboto, 6, XFontStyleEx.Bold);
        _fontS = new XFont(Roboto, 7, XFontStyleEx.Regular);
        _fontSBold = new XFont(Roboto, 7, XFontStyleEx.Bold);
        _fontM = new XFont(Roboto, 8, XFontStyleEx.Regular);
        _fontMBold = new XFont(Roboto, 8, XFontStyleEx.Bold);
        _fontL = new XFont(Roboto, 10, XFontStyleEx.Regular);
        _fontXl = new XFont(Roboto, 12, XFontStyleEx.Regular);
        _fontLBold = new XFont(Roboto, 10, XFontStyleEx.Bold);

        // Defaults to 300 so a detail table has a cursor even without a summary; AddSummarySection
        // overwrites it.
        _detailedTableStartY = 300.0;
    }

    /// <summary>
    /// Builds one section per connection, each on its own page with branding, connection name,
    /// summary and scans table; the scans table may add continuation pages after it. The summary
    /// totals come from the whole result (TotalScans, ScansWithIssues), so every connection page
    /// repeats the same counts.
    /// </summary>
    public async Task<Stream> GenerateAllScansPdf(AllScansPdfDto queryParams, PdfType type, CancellationToken cancellationToken)
    {
        using var document = new PdfDocument();
        document.Info.Title = "Scan Results Report";

        var stream = new MemoryStream();

        // Fetched after the document is created but before any page is added. If the fetch throws,
        // the using disposes the document with nothing drawn.
        var pdfInformation = await _pdfBuilderHelper.GetPdfAllScansInformation(queryParams, cancellationToken);

        // NOTE: Many hardcoded X and Y positions down the methods, using the upper left corner as (0,0)
        foreach (var scanInformation in pdfInformation.ConnectionScans)
        {
            // AddPage appends, so continuation pages from the previous connection's scans table
            // come before this one.
            var pdfPage = document.AddPage();

            var gfx = XGraphics.FromPdfPage(pdfPage);
            // The formatter is bound to this page's graphics and draws only on this page.
            var tf = new XTextFormatter(gfx);

            DrawJalridexBranding(gfx);
            DrawReportDate(gfx);
            // DrawReportDate gets no scan date here, so it prints the generation time and the
            // report title; no reference line follows the connection name.
            DrawStorage(gfx, scanInformation.Summary.ConnectionName);

            // The connection type is passed only here. With PdfType.AllScans it replaces the
            // Trigger Event column.
            AddSummarySection(gfx, tf, scanInformation.Summary, type, pdfInformation.TotalScans, pdfInformation.ScansWithIssues, scanInformation.ConnectionType.ToString());

            // Reads the _detailedTableStartY set by the summary call just above, so the two calls
            // must stay in this order.
            AddDetailedScansTable(gfx, tf, scanInformation.Scans);

            DrawFooter(gfx, pdfPage);
        }

        // When ConnectionScans is empty no page exists yet, so a page with only branding, date and
        // footer is added to give the document content.
        if (document.PageCount == 0)
        {
            var emptyPage = document.AddPage();
            var emptyGfx = XGraphics.FromPdfPage(emptyPage);
            DrawJalridexBranding(emptyGfx);
            DrawReportDate(emptyGfx);
            DrawFooter(emptyGfx, emptyPage);
        }

        // closeStream: false keeps the MemoryStream open after saving, even though the using
        // disposes the document. The stream is returned at whatever position Save left it, so a
        // reader may need to rewind it.
        document.Save(stream, closeStream: false);

        return stream;
    }

    /// <summary>
    /// Single-scan overview: one page with a files table that can grow onto continuation pages. The
    /// page and its graphics exist before the data is fetched.
    /// </summary>
    public async Task<Stream> GenerateOverviewPdf(string scanId, string productAddress, PdfType type, CancellationToken cancellationToken)
    {
        using var document = new PdfDocument();
        document.Info.Title = "Scan Results Report";

        var stream = new MemoryStream();
        var pdfPage = document.AddPage();

        var gfx = XGraphics.FromPdfPage(pdfPage);
        var tf = new XTextFormatter(gfx);

        var pdfInformation = await _pdfBuilderHelper.GetPdfOverviewInformation(scanId, productAddress, cancellationToken);

        DrawJalridexBranding(gfx);
        // Passing ScannedOn switches the date line to the scan time and drops the report title.
        DrawReportDate(gfx, pdfInformation.Summary.ScannedOn);

        // Draws the connection name, then the file or repository name with its reference.
        // Continuation pages of the files table repeat this header.
        DrawStorageAndReference(gfx, pdfInformation.Summary);

        // Overview totals count files, and their labels come from ItemPrefixPlural in the summary.
        AddSummarySection(gfx, tf, pdfInformation.Summary, type, pdfInformation.TotalFiles, pdfInformation.FilesWithIssues);

        AddDetailedFilesTable(gfx, tf, pdfInformation);

        DrawFooter(gfx, pdfPage);

        document.Save(stream, closeStream: false);
        return stream;
    }

    /// <summary>
    /// SBOM report for a whole scan. The flow is identical to GenerateSbomPdfForFile except for how
    /// the data is fetched.
    /// </summary>
    public async Task<Stream> GenerateSbomPdf(string scanId, string productAddress, PdfType type, CancellationToken cancellationToken)
    {
        using var document = new PdfDocument();
        document.Info.Title = "Scan Results Report";

        var stream = new MemoryStream();
        var pdfPage = document.AddPage();

        var gfx = XGraphics.FromPdfPage(pdfPage);
        var tf = new XTextFormatter(gfx);

        var pdfInformation = await _pdfBuilderHelper.GetPdfSbomInformation(scanId, productAddress, cancellationToken);

        DrawJalridexBranding(gfx);
        DrawReportDate(gfx, pdfInformation.Summary.ScannedOn);
        // Adds the SBOM author/tool and timestamp at the right of the second header line, unless
        // both are absent.
        DrawSbomDocumentInfo(gfx, pdfInformation.Summary);

        DrawStorageAndReference(gfx, pdfInformation.Summary);

        AddSummarySection(gfx, tf, pdfInformation.Summary, type, pdfInformation.TotalPackages, pdfInformation.VulnerablePackages);

        // No text formatter is passed, because the packages table creates its own formatters per
        // page and per cell.
        AddDetailedPackagesTable(gfx, pdfInformation);

        DrawFooter(gfx, pdfPage);

        document.Save(stream, closeStream: false);
        return stream;
    }

    /// <summary>
    /// Same layout as GenerateSbomPdf, but the data is looked up by file id rather than scan id.
    /// </summary>
    public async Task<Stream> GenerateSbomPdfForFile(string fileId, string productAddress, PdfType type, CancellationToken cancellationToken)
    {
        using var document = new PdfDocument();
        document.Info.Title = "Scan Results Report";

        var stream = new MemoryStream();
        var pdfPage = document.AddPage();

        var gfx = XGraphics.FromPdfPage(pdfPage);
        var tf = new XTextFormatter(gfx);

        var pdfInformation = await _pdfBuilderHelper.GetPdfSbomInformationByFileId(fileId, productAddress, cancellationToken);

        DrawJalridexBranding(gfx);
        DrawReportDate(gfx, pdfInformation.Summary.ScannedOn);
        DrawSbomDocumentInfo(gfx, pdfInformation.Summary);

        DrawStorageAndReference(gfx, pdfInformation.Summary);

        AddSummarySection(gfx, tf, pdfInformation.Summary, type, pdfInformation.TotalPackages, pdfInformation.VulnerablePackages);

        AddDetailedPackagesTable(gfx, pdfInformation);

        DrawFooter(gfx, pdfPage);

        document.Save(stream, closeStream: false);
        return stream;
    }

    /// <summary>
    /// Uses only fixed positions and embedded images, so it draws identically on first and
    /// continuation pages.
    /// </summary>
    private static void DrawJalridexBranding(XGraphics gfx)
    {
        // Jalridex top dark bar
        var jalridexTopPngWithBackgroundStream = AssemblyHelper.LoadEmbeddedResourceStream(AssetDictionary[Assets.JalridexTopImg]);
        // The bar spans X 0 to 595 and Y -10 to 10, so only its lower half falls on the page.
        gfx.DrawImage(XImage.FromStream(jalridexTopPngWithBackgroundStream), new XRect(0, -10, 595, (int)ThinMargin * 2));

        // Jalridex logo
        var jalridexPngWithBackgroundStream = AssemblyHelper.LoadEmbeddedResourceStream(AssetDictionary[Assets.JalridexImg]);
        // The logo box is 105 × 28 at X 30, Y 20.
        gfx.DrawImage(XImage.FromStream(jalridexPngWithBackgroundStream), new XRect(Margin + 10, ScanInfoTableY - 95, 105, 28));
    }

    /// <summary>
    /// Two modes. With a scan date it prints "Scanned ..." in UTC only. Without one it prints the
    /// current time as "Generated ..." plus the report title on the line below.
    /// </summary>
    private void DrawReportDate(XGraphics gfx, DateTime? scannedOn = null)
    {
        //Time in UTC
        if (scannedOn != null)
        {
            // The 10-point-wide rect with TopLeft alignment only anchors the text at X 405, Y 25;
            // the string runs past the rect's width.
            gfx.DrawString($"Scanned {scannedOn.Value.ToUniversalTime():yyyy/MM/dd, h:mm tt UTC}", _fontL, XBrushes.Black,
                new XRect(TableWidth - 150, Margin + 5, 10, (int)Margin), XStringFormats.TopLeft);
        }
        else
        {
            gfx.DrawString($"Generated {DateTime.Now.ToUniversalTime():yyyy/MM/dd, h:mm tt UTC}", _fontL, XBrushes.Black,
                new XRect(TableWidth - 150, Margin + 5, 10, (int)Margin), XStringFormats.TopLeft);

            // The title is anchored at X 473, Y 35 (555 - 82, 2 × 20 - 5).
            gfx.DrawString("Scan Results Report", _fontLBold, XBrushes.Black,
                new XRect(TableWidth - 82, Margin * 2 - 5, 10, (int)Margin), XStringFormats.TopLeft);
        }
    }

    /// <summary>
    /// Builds "SBOM: author (tool), timestamp". A missing author with a present timestamp still
    /// prints "SBOM: -, timestamp".
    /// </summary>
    private void DrawSbomDocumentInfo(XGraphics gfx, PdfSummary pdfSummary)
    {
        var author = FormatSbomAuthor(pdfSummary.SbomAuthor, pdfSummary.SbomAuthorTool);
        var timestamp = FormatSbomTimestamp(pdfSummary.SbomTimestamp);
        // Both formatters fall back to "-" when their input is empty, so this compares against
        // that placeholder.
        if (author == "-" && timestamp == "-")
        {
            return;
        }

        var line = timestamp == "-" ? $"SBOM: {author}" : $"SBOM: {author}, {timestamp}";
        // TopRight alignment in a rect from X 20 spanning 555 points right-aligns the line at X
        // 575, Y 35.
        gfx.DrawString(line, _fontL, XBrushes.Black,
            new XRect(Margin, Margin * 2 - 5, TableWidth, (int)Margin), XStringFormats.TopRight);
    }

    /// <summary>
    /// The tool is shown only alongside an author. With the author blank the result is "-", even
    /// when a tool is present.
    /// </summary>
    private static string FormatSbomAuthor(string? author, string? tool)
    {
        if (string.IsNullOrWhiteSpace(author))
        {
            return "-";
        }

        return string.IsNullOrWhiteSpace(tool) ? author : $"{author} ({tool})";
    }

    /// <summary>
    /// Normalises a timestamp to "yyyy-MM-dd HH:mm UTC". AssumeUniversal treats a value without an
    /// offset as UTC, and AdjustToUniversal converts one that has an offset. Blank input gives "-",
    /// and text that does not parse is returned unchanged.
    /// </summary>
    private static string FormatSbomTimestamp(string? timestamp)
    {
        if (string.IsNullOrWhiteSpace(timestamp))
        {
            return "-";
        }

        if (!DateTimeOffset.TryParse(
            timestamp,
            CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
            out var parsed))
        {
            return timestamp;
        }

        return parsed.ToString("yyyy-MM-dd HH:mm 'UTC'", CultureInfo.InvariantCulture);
    }

    private void DrawFooter(XGraphics gfx, PdfPage pdfPage)
    {
        gfx.DrawString(FooterText1, _fontM, XBrushes.Gray,
            new XRect(30,
                (pdfPage.Height - XUnit.FromPoint(ThinMargin * 4)).Point,
                (pdfPage.Width - XUnit.FromPoint(ThinMargin * 6)).Point,
                (int)Margin), XStringFormats.TopLeft);

        gfx.DrawString(FooterText2, _fontM, XBrushes.Gray,
            new XRect(30,
                (pdfPage.Height - XUnit.FromPoint(ThinMargin * 3)).Point,
                (pdfPage.Width - XUnit.FromPoint(ThinMargin * 6)).Point,
                (int)Margin), XStringFormats.TopLeft);
    }

    /// <summary>
    /// True when the text contains any Hiragana, Katakana, CJK unified ideograph, Arabic, Hebrew or
    /// Thai character. On a match that exceeds the one-second timeout, Regex.IsMatch throws
    /// RegexMatchTimeoutException.
    /// </summary>
    private static bool IsSpecialLanguage(string text)
    {
        const string pattern = @"[\p{IsHiragana}|\p{IsKatakana}|\p{IsCJKUnifiedIdeographs}|\p{IsArabic}|\p{IsHebrew}|\p{IsThai}]+";
        return Regex.IsMatch(text, pattern, RegexOptions.None, TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Picks the 12-point header font: the combined fallback font for those scripts, Roboto
    /// otherwise.
    /// </summary>
    private XFont FontUsageXl(string text)
    {
        return IsSpecialLanguage(text) ? _combinedFontXl : _fontXl;
    }

    /// <summary>
    /// Header for single-scan reports: the connection name at Y 80, then "name / reference" at Y
    /// 95.
    /// </summary>
    private void DrawStorageAndReference(XGraphics gfx, PdfSummary pdfSummary)
    {
        var headerTitle = pdfSummary.ConnectionName;

        DrawStorage(gfx, headerTitle);

        // Determine the label and value pair dynamically
        var reference = " / " + pdfSummary.RepositoryReference;

        // Skip the reference for these cases
        reference = pdfSummary.ProtocolType switch
        {
            ProtocolType.Http or ProtocolType.InternalGateway or ProtocolType.ExternalGateway =>
                "",
            _ => reference
        };

        // Prefers the scanned file name and falls back to the repository name. For Http and
        // gateway protocols the reference part is empty, leaving just the name.
        DrawReference(gfx, pdfSummary.ScannedFileName ?? pdfSummary.RepositoryName, reference);
    }

    /// <summary>
    /// A 200-point-wide box at X 20, Y 80, height 28 (0.7 × 40). The font depends on the text's
    /// script.
    /// </summary>
    private void DrawStorage(XGraphics gfx, string connectionName)
    {
        // Storage Info
        gfx.DrawString(
            connectionName,
            FontUsageXl(connectionName),
            BlueBrush,
            new XRect(Margin, ScanInfoTableY - 35, 200, 0.7 * Margin * 2),
            XStringFormats.TopLeft);
    }

    /// <summary>
    /// Name and reference are drawn as one string, so the font choice looks at both.
    /// </summary>
    private void DrawReference(
        XGraphics gfx, string repositoryName, string reference)
    {
        // Reference Info
        gfx.DrawString(
            repositoryName + reference,
            FontUsageXl(repositoryName + reference),
            BlueBrush,
            new XRect(Margin, TopMargin, 200, 0.7 * Margin * 2),
            XStringFormats.TopLeft);
    }

    /// <summary>
    /// Draws two bordered tables. The top one, from Y 150 and 43 high, holds Threats, Secrets and
    /// the five vulnerability pills. The second, from Y 193, holds five 111-point columns and grows
    /// with the wrapped workflow or remediation text. The method's last step sets
    /// _detailedTableStartY below the second table.
    /// </summary>
    private void AddSummarySection(XGraphics gfx, XTextFormatter tf, PdfSummary pdfSummary, PdfType type,
        int totalCount, int issuesCount, string connectionType = "")
    {
        // Same face and size as _fontLBold; used for the vulnerability counts.
        var font3 = new XFont(Roboto, 10, XFontStyleEx.Bold);

        // Both wrapping columns are measured 101 points wide with a tall limit, so the helper
        // reports their full wrapped height.
        var availableWidthWorkflow = new XRect(0, 0, 101, 1000);
        var workflowUsedMeasured = _pdfBuilderHelper.MeasureTextHeight(pdfSummary.WorkflowUsed, _fontM, availableWidthWorkflow);
        var remediationsText = string.Join(", ", pdfSummary.Remediations);
        var availableWidthRem = new XRect(0, 0, 101, 1000);
        var remediationsMeasured = _pdfBuilderHelper.MeasureTextHeight(remediationsText != "" ? remediationsText : "-", _fontM, availableWidthRem);
        // The taller of the two wrapped texts decides how much the second table grows.
        var maxNeededHeight = Math.Max(workflowUsedMeasured, remediationsMeasured);

        // Base height of the second table. Text taller than 15 points adds its excess plus 10: a
        // measured 30 gives 43 + 15 + 10 = 68.
        double tableY2 = 43;
        if (maxNeededHeight > 15)
        {
            var diff = maxNeededHeight - 15;
            tableY2 += diff + ThinMargin;
        }

        // Summary Table Headers
        gfx.DrawRectangle(XPens.LightGray, Margin, Margin + 130, TableWidth, 43);
        // The second table starts right under the first (150 + 43 = 193).
        gfx.DrawRectangle(XPens.LightGray, Margin, Margin + 173, TableWidth, tableY2);

        // Vertical lines - after first column
        var cellWidth = ColumnWidth * 2;

        // Separators fall at 20 + 111 = 131 and at 242. They split the top table into Threats,
        // Secrets and a wide Vulnerabilities cell.
        var summaryStartX = 20.0;

        // Draw column separators based on actual cell widths
        double xPos = summaryStartX;

        // After "Threats"
        int tableHeight = 33;
        // The separator runs from Y 155 to 188 (Margin + 135, plus 33).
        gfx.DrawLine(XPens.LightGray, xPos += cellWidth, Margin + 135, xPos, Margin + 135 + tableHeight);

        // After "Secrets"
        gfx.DrawLine(XPens.LightGray, xPos += cellWidth, Margin + 135, xPos, Margin + 135 + tableHeight);

        // Separators in the second table sit at X 131, 242, 353 and 464. They run from Y 198 for
        // tableY2 - 10, so they stop 5 points short of the bottom border at 193 + tableY2.
        var tableHeight2 = tableY2 - 10;
        for (var i = 1; i < 5; i++)
        {
            gfx.DrawLine(
                XPens.LightGray,
                Margin + i * 111, 43 + 155,
                Margin + i * 111, 43 + 155 + tableHeight2);
        }

        var threatsStatus = pdfSummary.ThreatsMessage;
        var secretsStatus = pdfSummary.SecretsMessage;

        gfx.DrawString("Threats", _fontLBold, _textBrush, new XRect(Margin + 5, Margin + 135, 101, HeightOfTextBox), XStringFormats.TopLeft);
        // Exact string match: only "Threats Found" becomes a red pill, sized to the text plus 10.
        // Any other message is printed as plain text.
        if (threatsStatus == "Threats Found")
        {
            var size = gfx.MeasureString("Threats Found", _fontM);
            var width = size.Width + ThinMargin;
            var x = Margin + 5;
            var y = Margin + 155;
            gfx.DrawRectangle(CriticalBrush, x, y, width, 14);
            gfx.DrawString("Threats Found", _fontM, XBrushes.White, new XRect(x, y, width, 14), XStringFormats.Center);
        }
        else
        {
            gfx.DrawString(threatsStatus, _fontM, _textBrush, new XRect(Margin + 5, Margin + 155, 101, HeightOfTextBox), XStringFormats.TopLeft);
        }

        gfx.DrawString("Secrets", _fontLBold, _textBrush, new XRect(Margin + 5 + 111, Margin + 135, 101, HeightOfTextBox), XStringFormats.TopLeft);
        // Same rule for secrets, one 111-point column to the right.
        if (secretsStatus == "Secrets Found")
        {
            var size = gfx.MeasureString("Secrets Found", _fontM);
            var width = size.Width + ThinMargin;
            const double x = Margin + 5 + 111;
            const double y = Margin + 155;
            gfx.DrawRectangle(CriticalBrush, x, y, width, 14);
            gfx.DrawString("Secrets Found", _fontM, XBrushes.White, new XRect(x, y, width, 14), XStringFormats.Center);
        }
        else
        {
            gfx.DrawString(secretsStatus, _fontM, _textBrush, new XRect(Margin + 5 + 111, Margin + 155, 101, HeightOfTextBox), XStringFormats.TopLeft);
        }

        // The label box is 323 wide, leaving the rest of the table to the pill row below.
        gfx.DrawString(VulnerabilitiesLabel, _fontLBold, _textBrush, new XRect(Margin + 5 + 222, Margin + 135, 323, HeightOfTextBox), XStringFormats.TopLeft);

        // Running X for the pills, starting at 247. Each severity moves it by the count's width +
        // 5, then by the pill width (label + 10) + 10. With a count "3" of width w, the CRITICAL
        // pill starts at 252 + w.
        double vulnerabilityXPosition = 247;
        const double vulnerabilityYPosition = Margin + 155;

        var criticalText = pdfSummary.VulnerabilityIssues.Critical.ToString();
        gfx.DrawString(criticalText, font3, _textBrush, new XRect(
            vulnerabilityXPosition, vulnerabilityYPosition,
            20, 16),
            XStringFormats.CenterLeft);

        var criticalNumber = gfx.MeasureString(criticalText, font3).Width;
        vulnerabilityXPosition += criticalNumber + 5;

        var criticalLabel = gfx.MeasureString("CRITICAL", _fontMBold);
        var criticalWidth = criticalLabel.Width + ThinMargin;
        gfx.DrawRectangle(CriticalBrush, vulnerabilityXPosition, vulnerabilityYPosition, criticalWidth, 14);
        gfx.DrawString("CRITICAL", _fontMBold, XBrushes.White, new XRect(vulnerabilityXPosition, vulnerabilityYPosition, criticalWidth, 16),
            XStringFormats.Center);

        vulnerabilityXPosition += criticalWidth + ThinMargin;

        var highText = pdfSummary.VulnerabilityIssues.High.ToString();
        gfx.DrawString(highText, font3, _textBrush, new XRect(
            vulnerabilityXPosition, vulnerabilityYPosition,
            20, 16),
            XStringFormats.CenterLeft);

        var highNumber = gfx.MeasureString(highText, font3).Width;
        vulnerabilityXPosition += highNumber + 5;

        var highLabel = gfx.MeasureString("HIGH", _fontMBold);
        var highWidth = highLabel.Width + ThinMargin;
        gfx.DrawRectangle(HighBrush, vulnerabilityXPosition, vulnerabilityYPosition, highWidth, 14);
        gfx.DrawString("HIGH", _fontMBold, XBrushes.White, new XRect(vulnerabilityXPosition, vulnerabilityYPosition, highWidth, 16),
            XStringFormats.Center);

        vulnerabilityXPosition += highWidth + ThinMargin;

        var mediumText = pdfSummary.VulnerabilityIssues.Medium.ToString();
        gfx.DrawString(mediumText, font3, _textBrush, new XRect(
            vulnerabilityXPosition, vulnerabilityYPosition,
            20, 16),
            XStringFormats.CenterLeft);

        var mediumNumber = gfx.MeasureString(mediumText, font3).Width;
        vulnerabilityXPosition += mediumNumber + 5;

        var mediumLabel = gfx.MeasureString("MEDIUM", _fontMBold);
        var mediumWidth = mediumLabel.Width + ThinMargin;
        gfx.DrawRectangle(MediumBrush, vulnerabilityXPosition, vulnerabilityYPosition, mediumWidth, 14);
        gfx.DrawString("MEDIUM", _fontMBold, XBrushes.White, new XRect(vulnerabilityXPosition, vulnerabilityYPosition, mediumWidth, 16),
            XStringFormats.Center);

        vulnerabilityXPosition += mediumWidth + ThinMargin;

        var lowText = pdfSummary.VulnerabilityIssues.Low.ToString();
        gfx.DrawString(lowText, font3, _textBrush, new XRect(
            vulnerabilityXPosition, vulnerabilityYPosition,
            20, 16),
            XStringFormats.CenterLeft);

        var lowNumber = gfx.MeasureString(lowText, font3).Width;
        vulnerabilityXPosition += lowNumber + 5;
        const string lowLabel = "LOW";
        var lowLabelMeasured = gfx.MeasureString(lowLabel, _fontMBold);
        var lowWidth = lowLabelMeasured.Width + ThinMargin;
        gfx.DrawRectangle(LowBrush, vulnerabilityXPosition, vulnerabilityYPosition, lowWidth, 14);
        gfx.DrawString(lowLabel, _fontMBold, XBrushes.White, new XRect(vulnerabilityXPosition, vulnerabilityYPosition, lowWidth, 16),
            XStringFormats.Center);

        vulnerabilityXPosition += lowWidth + ThinMargin;

        var unknownText = pdfSummary.VulnerabilityIssues.Unknown.ToString() ?? "0";
        gfx.DrawString(unknownText, font3, _textBrush, new XRect(
            vulnerabilityXPosition, vulnerabilityYPosition,
            20, 16),
            XStringFormats.CenterLeft);

        var unknownNumber = gfx.MeasureString(unknownText, font3).Width;
        vulnerabilityXPosition += unknownNumber + 5;
        const string unknownLabel = "UNKNOWN";
        var unknownLabelMeasured = gfx.MeasureString(unknownLabel, _fontMBold);
        var unknownWidth = unknownLabelMeasured.Width + ThinMargin;
        gfx.DrawRectangle(UnknownBrush, vulnerabilityXPosition, vulnerabilityYPosition, unknownWidth, 14);
        gfx.DrawString(unknownLabel, _fontMBold, XBrushes.White, new XRect(vulnerabilityXPosition, vulnerabilityYPosition, unknownWidth, 16), XStringFormats.Center);

        // Second-table text row: labels at Y 198, values at Y 218.
        var tableY = Margin + 173;

        // AllScans shows the connection type in the first column; other report types show the
        // trigger event.
        if (type == PdfType.AllScans)
        {
            gfx.DrawString("Connection Type", _fontLBold, _textBrush, new XRect(Margin + 5, tableY + 5, 101, HeightOfTextBox), XStringFormats.TopLeft);
            gfx.DrawString(connectionType ?? "", _fontM, _textBrush, new XRect(Margin + 5, tableY + 25, 101, HeightOfTextBox), XStringFormats.TopLeft);
        }
        else
        {
            gfx.DrawString("Trigger Event", _fontLBold, _textBrush, new XRect(Margin + 5, tableY + 5, 101, HeightOfTextBox), XStringFormats.TopLeft);
            gfx.DrawString(pdfSummary.TriggerEvent, _fontM, _textBrush, new XRect(Margin + 5, tableY + 25, 101, HeightOfTextBox), XStringFormats.TopLeft);
        }

        gfx.DrawString("Workflow Used", _fontLBold, _textBrush, new XRect(20 + 111 + 5, tableY + 5, 101, HeightOfTextBox), XStringFormats.TopLeft);
        // Alignment is set on the shared formatter here. In the all-scans flow,
        // AddDetailedScansTable later switches the same instance to Center.
        tf.Alignment = XParagraphAlignment.Left;
        var workflowUsedY = tableY + 25;
        // The wrapped value box is tableY2 - 30 high, e.g. 13 for the base height of 43.
        var workflowUsedHeightTable = tableY2 - 30;

        tf.DrawString(pdfSummary.WorkflowUsed, _fontM, _textBrush,
            new XRect(20 + 111 + 5, workflowUsedY, 101, workflowUsedHeightTable));

        gfx.DrawString("Remediation", _fontLBold, _textBrush, new XRect(20 + 2 * 111 + 5, tableY + 5, 101, HeightOfTextBox), XStringFormats.TopLeft);
        var remediationsY = tableY + 25;
        var remediationHeightTable = tableY2 - 30;

        tf.DrawString(remediationsText != "" ? remediationsText : "-", _fontM, _textBrush,
            new XRect(20 + 2 * 111 + 5, remediationsY, 101, remediationHeightTable));

        // X 358 is the fourth column: 20 + 3 × 111 + 5.
        const int leftMargin = 20 + 3 * 111 + 5;

        // Labels depend on the report type. Any other PdfType throws ArgumentOutOfRangeException
        // after the tables above have already been drawn.
        var totalLabel = type switch
        {
            PdfType.AllScans => "Total Scans",
            PdfType.Overview => $"Total {pdfSummary.ItemPrefixPlural}",
            PdfType.Sbom => "Total Packages",
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };

        var issuesLabel = type switch
        {
            PdfType.AllScans => "Scans With Issues",
            PdfType.Overview => $"Blocked {pdfSummary.ItemPrefixPlural}",
            PdfType.Sbom => "Vulnerable Packages",
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };

        gfx.DrawString(totalLabel, _fontLBold, _textBrush, new XRect(leftMargin, tableY + 5, 101, HeightOfTextBox), XStringFormats.TopLeft);
        gfx.DrawString(totalCount.ToString(), _fontM, _textBrush, new XRect(leftMargin, tableY + 25, 101, HeightOfTextBox), XStringFormats.TopLeft);

        gfx.DrawString(issuesLabel, _fontLBold, _textBrush, new XRect(20 + 4 * 111 + 5, tableY + 5, 101, HeightOfTextBox), XStringFormats.TopLeft);
        gfx.DrawString(issuesCount.ToString(), _fontM, _textBrush, new XRect(20 + 4 * 111 + 5, tableY + 25, 101, HeightOfTextBox), XStringFormats.TopLeft);

        // The detail table starts 15 points under the second table: with tableY2 = 43, that is 193
        // + 43 + 15 = 251.
        _detailedTableStartY = tableY + tableY2 + 10 + 5;
    }

    /// <summary>
    /// Paged scans table. The outer loop draws a header band per page, and the inner loop draws
    /// rows until the list ends or the cursor reaches 780. The page then gets a footer; if rows
    /// remain, a new page follows with branding and generation date only, and the cursor resumes at
    /// 150. Row height is the tallest wrapped cell, at least 20, times 1.2.
    /// </summary>
    private void AddDetailedScansTable(XGraphics gfx, XTextFormatter tf, List<PdfScan> scans)
    {
        // Starts from the position the summary computed on the first page.
        var yPoint = _detailedTableStartY;

        // Subheaders
        var fontNew = new XFont(Roboto, 6, XFontStyleEx.Bold);

        // Without an attached page there is no document to add pages to, so nothing is drawn.
        if (gfx.PdfPage is null) return;
        var document = gfx.PdfPage.Owner;
        var currentPage = gfx.PdfPage;

        var i = 0;
        // i is shared by both loops, so the inner loop resumes where the previous page stopped.
        while (i < scans.Count)
        {
            // Unit width 555 × 0.95 / 10 = 52.725. The columns take 1.9, 0.7, 0.7, 1.2, 0.7, 0.7,
            // 0.7 and 0.7 units, 7.3 in total, about 385 points starting at X 30.
            var widthScans = TableWidth * 0.95 / 10;
            // The gray band covers the full 555-point table width, while the columns occupy about
            // 385 of it.
            gfx.DrawRectangle(_headerBrush, 20, yPoint, TableWidth, RowHeight);
            var xPositionScans = Margin + MarginScansTable;
            gfx.DrawString("Scanned Reference", _fontXs, _textBrush,
                new XRect(xPositionScans, yPoint, widthScans * 1.9, RowHeight), XStringFormats.Center);
            xPositionScans += widthScans * 1.9;
            gfx.DrawString("Threat Status", fontNew, _textBrush,
                new XRect(xPositionScans, yPoint, widthScans * 0.7, RowHeight), XStringFormats.Center);
            xPositionScans += widthScans * 0.7;
            gfx.DrawString("Secret Status", fontNew, _textBrush,
                new XRect(xPositionScans, yPoint, widthScans * 0.7, RowHeight), XStringFormats.Center);
            xPositionScans += widthScans * 0.7;
            gfx.DrawString("Vulnerability Status", fontNew, _textBrush,
                new XRect(xPositionScans, yPoint, widthScans * 1.2, RowHeight), XStringFormats.Center);
            xPositionScans += widthScans * 1.2;
            gfx.DrawString("Workflow Used", fontNew, _textBrush,
                new XRect(xPositionScans, yPoint, widthScans * 0.7, RowHeight), XStringFormats.Center);
            xPositionScans += widthScans * 0.7;
            gfx.DrawString("License Risk", fontNew, _textBrush,
                new XRect(xPositionScans, yPoint, widthScans * 0.7, RowHeight), XStringFormats.Center);
            xPositionScans += widthScans * 0.7;
            gfx.DrawString("Remediation", fontNew, _textBrush,
                new XRect(xPositionScans, yPoint, widthScans * 0.7, RowHeight), XStringFormats.Center);
            xPositionScans += widthScans * 0.7;
            gfx.DrawString("Scanned On", fontNew, _textBrush,
                new XRect(xPositionScans, yPoint, widthScans * 0.7, RowHeight), XStringFormats.Center);

            yPoint += RowHeight;

            // The limit is tested against the row's start Y only; the row's own height is not
            // included.
            for (; i < scans.Count && yPoint < PackagesMaxYPosition; i++)
            {
                PdfScan scan = scans[i];

                var widthScans2 = widthScans;
                var xPositionScans2 = Margin + ThinMargin;

                var scannedReference = scan.ScannedReference;
                // References over 30 characters are cut to 27 plus "...", so the result is exactly
                // 30.
                if (scannedReference.Length > 30)
                {
                    scannedReference = scannedReference.Substring(0, 27) + "...";
                }

                var workflowUsedScans = scan.WorkflowUsed;
                var licenseRiskTextScans = string.Join(", ", scan.LicenseRisk);
                // Null or empty remediations print "-".
                var updateRemediations = scan.Remediations != null && scan.Remediations.Count > 0
                    ? string.Join(", ", scan.Remediations)
                    : "-";

                // Workflow, license and remediation text are measured at their 0.7-unit column
                // width (about 36.9 points) to find how far each wraps.
                var availableWidthWorkflowScans = new XRect(xPositionScans2 + (widthScans2 * 1.9) + (widthScans2 * 0.7) + (widthScans2 * 1.2), yPoint, widthScans2 * 0.7, 1000);
                var workflowHeight = _pdfBuilderHelper.MeasureTextHeight(workflowUsedScans, _fontXs, availableWidthWorkflowScans);

                var availableWidthLicenseRisk = new XRect(xPositionScans2 + (widthScans2 * 1.9) + (widthScans2 * 0.7) + (widthScans2 * 1.2) + (widthScans2 * 0.7),
                    yPoint, widthScans2 * 0.7, 1000);
                var licenseRiskHeight = _pdfBuilderHelper.MeasureTextHeight(licenseRiskTextScans != "" ? licenseRiskTextScans : "-", _fontXs, availableWidthLicenseRisk);

                var availableWidthUpdateRemediationsScans = new XRect(xPositionScans2 + (widthScans2 * 1.9) + (widthScans2 * 0.7) + (widthScans2 * 1.2) + (widthScans2 * 0.7) + (widthScans2 * 0.7),
                    yPoint, widthScans2 * 0.7, 1000);
                var remediationsHeight = _pdfBuilderHelper.MeasureTextHeight(updateRemediations, _fontXs, availableWidthUpdateRemediationsScans);

                // A floor of 20, then 20% extra: if the tallest cell measures 30 the row is 36
                // high, and short text gives 24.
                var maxHeight = Math.Max(20, Math.Max(workflowHeight, Math.Max(licenseRiskHeight, remediationsHeight)));

                maxHeight *= 1.2;

                var referenceRect = new XRect(xPositionScans2, yPoint, widthScans2 * 1.9, maxHeight);
                gfx.DrawString(
                    scannedReference,
                    _fontXs,
                    BlueBrush,
                    referenceRect,
                    XStringFormats.Center);

                xPositionScans2 += widthScans2 * 1.9;

                // The link area is the reference cell. PDF rectangles measure Y from the page
                // bottom, so top-based values are subtracted from the page height: a cell from 300
                // to 324 on a page of height H maps to H - 324 up to H - 300.
                if (!string.IsNullOrEmpty(scan.Link))
                {
                    var pdfPageLink = gfx.PdfPage;
                    var pageHeight = pdfPageLink?.Height.Value ?? 0;

                    var bottomLeft = new XPoint(referenceRect.Left, pageHeight - referenceRect.Bottom);
                    var topRight = new XPoint(referenceRect.Right, pageHeight - referenceRect.Top);
                    var linkRect = new PdfRectangle(bottomLeft, topRight);

                    var annotation = PdfLinkAnnotation.CreateWebLink(linkRect, scan.Link);
                    gfx.PdfPage?.Annotations.Add(annotation);
                }

                // Failed or cancelled scans replace both status columns with "Scan <status>":
                // light red for "Failed", dark yellow for any other status. An empty status leaves
                // both cells blank.
                if (scan.IsScanFailedOrCancelled)
                {
                    string scanStatusText = !string.IsNullOrEmpty(scan.ScanStatus) ? $"Scan {scan.ScanStatus}" : "";
                    XBrush scanStatusBrush = scan.ScanStatus == "Failed" ? LightRedBrush : DarkYellowBrush;

                    gfx.DrawString(scanStatusText, _fontXsBold, scanStatusBrush, new XRect(xPositionScans2, yPoint, widthScans2 * 0.7, maxHeight), XStringFormats.Center);
                    xPositionScans2 += widthScans2 * 0.7;
                    gfx.DrawString(scanStatusText, _fontXsBold, scanStatusBrush, new XRect(xPositionScans2, yPoint, widthScans2 * 0.7, maxHeight), XStringFormats.Center);
                }
                else
                {
                    var threatsTextScans = scan.ThreatsMessage;
                    XBrush threatsBrushScans = threatsTextScans == "Threats Found" ? CriticalBrush : _textBrush;
                    gfx.DrawString(threatsTextScans, _fontXs, threatsBrushScans, new XRect(xPositionScans2, yPoint, widthScans2 * 0.7, maxHeight), XStringFormats.Center);
                    xPositionScans2 += widthScans2 * 0.7;

                    var secretsTextScans = scan.SecretsMessage;
                    XBrush secretsBrushScans = secretsTextScans == "Secrets Found" ? CriticalBrush : _textBrush;
                    gfx.DrawString(secretsTextScans, _fontXs, secretsBrushScans, new XRect(xPositionScans2, yPoint, widthScans2 * 0.7, maxHeight), XStringFormats.Center);
                }

                // Moves past the secret column in both branches; in the failed branch the first
                // advance already happened inside it.
                xPositionScans2 += widthScans2 * 0.7;

                double startX = xPositionScans2;

                var severityToColor = new Dictionary<string, XColor>
                {
                    { "C", DarkRed }, { "H", Orange }, { "M", Yellow }, { "L", LightYellow }, { "U", Grey }
                };

                var counts = scan.VulnerabilityCounts;

                string[] severities = { "C", "H", "M", "L", "U" };

                // Each badge is "<count> <letter>" measured in 6-point bold plus 4 points of
                // padding. The widths are computed first so the group can be centred before
                // drawing.
                var boxWidths = severities.Select(severity =>
                {
                    var count = severity switch
                    {
                        "C" => counts.Critical,
                        "H" => counts.High,
                        "M" => counts.Medium,
                        "L" => counts.Low,
                        "U" => counts.Unknown,
                        _ => 0
                    };

                    var text = $"{count} {severity}";
                    var size = gfx.MeasureString(text, _fontXsBold);
                    return size.Width + 4;
                }).ToArray();

                // Badges are separated by 2 points, so four gaps are added to the widths.
                var totalBoxesWidth = boxWidths.Sum() + ((boxWidths.Length - 1) * 2);

                // Centres the group in the 1.2-unit column (about 63.3 points). If the badges are
                // wider than the column, the start moves left of it.
                var startXShared = startX + (widthScans2 * 1.2 - totalBoxesWidth) / 2;
                var xShared = startXShared;

                for (var j = 0; j < severities.Length; j++)
                {
                    var severity = severities[j];
                    var count = severity switch
                    {
                        "C" => counts.Critical,
                        "H" => counts.High,
                        "M" => counts.Medium,
                        "L" => counts.Low,
                        "U" => counts.Unknown,
                        _ => 0
                    };

                    var text = $"{count} {severity}";
                    var width = boxWidths[j];
                    var brush = new XSolidBrush(severityToColor[severity]);
                    // Badges are 16 high and centred vertically in the row: in a 24-high row they
                    // start 4 points down.
                    var y = yPoint + ((maxHeight - 16) / 2);

                    gfx.DrawRectangle(brush, xShared, y, width, 16);
                    // Failed or cancelled scans keep the colored boxes but show "-", while the
                    // widths still come from the counts.
                    gfx.DrawString(scan.IsScanFailedOrCancelled ? "-" : text, _fontXsBold, XBrushes.White,
                        new XRect(xShared, y, width, 16),
                        XStringFormats.Center);

                    xShared += width + 2;
                }

                xPositionScans2 += widthScans2 * 1.2;

                var workflowX = xPositionScans2;
                tf.Alignment = XParagraphAlignment.Center;

                // Each wrapped cell is pushed down by half the unused height: workflow text 10
                // high in a 24-high row starts 7 points down.
                var workflowY = (maxHeight - workflowHeight) / 2;
                tf.DrawString(workflowUsedScans, _fontXs, _textBrush,
                    new XRect(workflowX, yPoint + workflowY, widthScans2 * 0.7, maxHeight));

                xPositionScans2 += widthScans2 * 0.7;

                var licenseX = xPositionScans2;
                tf.Alignment = XParagraphAlignment.Center;
                var licenseY = (maxHeight - licenseRiskHeight) / 2;
                tf.DrawString(licenseRiskTextScans != "" ? licenseRiskTextScans : "-", _fontXs, _textBrush,
                    new XRect(licenseX, yPoint + licenseY, widthScans2 * 0.7, maxHeight));

                xPositionScans2 += widthScans2 * 0.7;

                var remediationX = xPositionScans2;
                tf.Alignment = XParagraphAlignment.Center;
                var remediationY = (maxHeight - remediationsHeight) / 2;
                tf.DrawString(updateRemediations, _fontXs, _textBrush,
                    new XRect(remediationX, yPoint + remediationY, widthScans2 * 0.7, maxHeight));

                xPositionScans2 += widthScans2 * 0.7;
                // ScannedOn is printed exactly as given; no date formatting happens here.
                gfx.DrawString(scan.ScannedOn, _fontXs, _textBrush,
                    new XRect(xPositionScans2, yPoint, widthScans2 * 0.7, maxHeight), XStringFormats.Center);

                yPoint += maxHeight;
            }

            // The footer goes on the page just filled, before a new page replaces the graphics.
            DrawFooter(gfx, currentPage);

            if (i < scans.Count && document != null)
            {
                var pdfPage = document.AddPage();
                currentPage = pdfPage;
                gfx = XGraphics.FromPdfPage(pdfPage);
                tf = new XTextFormatter(gfx);

                DrawJalridexBranding(gfx);
                DrawReportDate(gfx);
                // Continuation pages resume at Y 150 and carry no connection header. The table
                // header is redrawn at the top of the outer loop.
                yPoint = TopMargin + 55;
            }
        }
    }

    /// <summary>
    /// Overview files table. It pages like the scans table, but rows are a fixed 20 points that
    /// grow only for wrapped license text, and continuation pages repeat the connection and
    /// reference header.
    /// </summary>
    private void AddDetailedFilesTable(XGraphics gfx, XTextFormatter tf, PdfOverviewInformation pdfInformation)
    {
        if (gfx.PdfPage is null) return;

        // The state object carries page, graphics, formatter and cursor through the row helpers,
        // which replace them when a page is added.
        var state = new PdfRenderState
        {
            Document = gfx.PdfPage.Owner,
            CurrentPage = gfx.PdfPage,
            Gfx = gfx,
            Tf = tf,
            YPoint = _detailedTableStartY
        };

        var i = 0;
        while (i < pdfInformation.Files.Count)
        {
            DrawFilesTableHeader(state, pdfInformation.Summary.ItemPrefix);
            state.YPoint += RowHeight;

            // The row limit is checked before each row against 780, so the last row on a page can
            // end below it.
            for (; i < pdfInformation.Files.Count && state.YPoint < PackagesMaxYPosition; i++)
            {
                DrawFileRow(state, pdfInformation.Files[i]);
            }

            // This path draws the footer itself, since StartFilesContinuationPage does not.
            DrawFooter(state.Gfx, state.CurrentPage);

            if (i < pdfInformation.Files.Count)
            {
                StartFilesContinuationPage(state, pdfInformation.Summary);
            }
        }
    }

    /// <summary>
    /// Header band with six columns on a 55.5-point grid: name 2, threats 1.5, secrets 1.5,
    /// vulnerabilities 2, hash 1.5 and license 1.5 units, filling the full 555 width.
    /// </summary>
    private void DrawFilesTableHeader(PdfRenderState state, string itemPrefix)
    {
        var gfx = state.Gfx;
        var yPoint = state.YPoint;
        var colWidth = TableWidth / 10.0;

        gfx.DrawRectangle(_headerBrush, Margin, yPoint, TableWidth, RowHeight);

        gfx.DrawString($"{itemPrefix} Name", _fontSBold, _textBrush, new XRect(Margin, yPoint, colWidth * 2, RowHeight), XStringFormats.Center);
        gfx.DrawString("Threat Status", _fontSBold, _textBrush, new XRect(Margin + colWidth * 2, yPoint, colWidth * 1.5, RowHeight), XStringFormats.Center);
        gfx.DrawString("Secret Status", _fontSBold, _textBrush, new XRect(Margin + colWidth * 3.5, yPoint, colWidth * 1.5, RowHeight), XStringFormats.Center);
        gfx.DrawString("Vulnerability Status", _fontSBold, _textBrush, new XRect(Margin + colWidth * 5, yPoint, colWidth * 2, RowHeight), XStringFormats.Center);
        gfx.DrawString("Hash", _fontSBold, _textBrush, new XRect(Margin + colWidth * 7, yPoint, colWidth * 1.5, RowHeight), XStringFormats.Center);
        gfx.DrawString("License Risk", _fontSBold, _textBrush, new XRect(Margin + colWidth * 8.5, yPoint, colWidth * 1.5, RowHeight), XStringFormats.Center);
    }

    /// <summary>
    /// Draws one file row at the state's cursor and advances the cursor by the row height. That
    /// height is 20 unless the wrapped license text needs more.
    /// </summary>
    private void DrawFileRow(PdfRenderState state, PdfFile file)
    {
        var gfx = state.Gfx;
        var tf = state.Tf!;
        var yPoint = state.YPoint;
        var colWidth = TableWidth / 10.0;

        var name = file.Name;
        var threatsText = file.ThreatsMessage;
        var secretsText = file.SecretsMessage;

        // Names over 25 characters become 22 plus "...". A null name skips only the name text, and
        // the rest of the row is still drawn.
        if (name is { Length: > 25 })
        {
            name = name[..22] + "...";
        }

        var nameRect = new XRect(Margin, yPoint, colWidth * 2, RowHeight);
        if (name != null)
        {
            gfx.DrawString(name, _fontM, BlueBrush, nameRect, XStringFormats.Center);
        }

        // Link each file item to it's respective url
        if (!string.IsNullOrEmpty(file.Link))
        {
            // Same top-to-bottom coordinate flip as the scans table, so the clickable area matches
            // the name cell.
            var pdfPageLink = gfx.PdfPage;
            var pageHeight = pdfPageLink?.Height.Value ?? 0;

            var bottomLeft = new XPoint(nameRect.Left, pageHeight - nameRect.Bottom);
            var topRight = new XPoint(nameRect.Right, pageHeight - nameRect.Top);
            var linkRect = new PdfRectangle(bottomLeft, topRight);

            var annotation = PdfLinkAnnotation.CreateWebLink(linkRect, file.Link);
            gfx.PdfPage?.Annotations.Add(annotation);
        }

        // Only the exact messages "Threats Found" and "Secrets Found" turn red.
        var threatBrush= threatsText == "Threats Found" ? CriticalBrush : _textBrush;
        var secretBrush = secretsText == "Secrets Found" ? CriticalBrush : _textBrush;

        gfx.DrawString(threatsText, _fontM, threatBrush, new XRect(Margin + colWidth * 2, yPoint, colWidth * 1.5, RowHeight), XStringFormats.Center);
        gfx.DrawString(secretsText, _fontM, secretBrush, new XRect(Margin + colWidth * 3.5, yPoint, colWidth * 1.5, RowHeight), XStringFormats.Center);

        DrawFileVulnerabilityBoxes(gfx, file.VulnerabilityCounts, yPoint);

        var hash = file.Hash;
        // Hashes longer than 10 characters show their first and last 5: a 64-character hash
        // becomes 13 characters.
        var formTextHash = hash.Length > 10 ? $"{hash.AsSpan(0, 5)}...{hash.AsSpan(hash.Length - 5)}" : hash;
        gfx.DrawString(formTextHash, _fontM, _textBrush, new XRect(Margin + colWidth * 7, yPoint, colWidth * 1.5, RowHeight), XStringFormats.Center);

        var licenseRiskText = string.Join(", ", file.LicenseRisk);

        tf.Alignment = XParagraphAlignment.Center;
        var cellX = Margin + colWidth * 8.5;
        var cellWidth = colWidth * 1.5;
        var availableWidth = new XRect(cellX, yPoint, cellWidth, 1000);
        // Measured at the 83.25-point license column width (55.5 × 1.5); empty risk text is shown
        // as "-".
        var measuredTextHeight = _pdfBuilderHelper.MeasureTextHeight(licenseRiskText != "" ? licenseRiskText : "-", _fontM, availableWidth);

        // Text up to 20 high keeps the 20-point row. Taller text gets 20% extra: 30 becomes 36,
        // with a (36 - 30) / 2 = 3 point top offset.
        var licenseRiskTextHeight = measuredTextHeight > RowHeight ? measuredTextHeight * 1.2 : RowHeight;
        var yLicenseRisk = (licenseRiskTextHeight - measuredTextHeight) / 2;

        tf.DrawString(licenseRiskText != "" ? licenseRiskText : "-", _fontM, _textBrush, new XRect(cellX, yPoint + yLicenseRisk, cellWidth, licenseRiskTextHeight));

        // Only the license column sets the row height; the other cells are drawn in 20-high boxes
        // regardless.
        state.YPoint += licenseRiskTextHeight;
    }

    /// <summary>
    /// Five severity boxes centred in the vulnerability column (X 297.5, 111 wide). Each box is its
    /// text width plus 6, with 3-point gaps, 16 high and placed 2 points below the row top.
    /// </summary>
    private void DrawFileVulnerabilityBoxes(XGraphics gfx, VulnerabilityCountsRest counts, double yPoint)
    {
        var severityToColor = new Dictionary<string, XColor>
        {
            { "C", DarkRed }, { "H", Orange }, { "M", Yellow }, { "L", LightYellow }, { "U", Grey }
        };

        string[] severities = { "C", "H", "M", "L", "U" };

        var boxWidths = severities.Select(severity =>
        {
            var count = SeverityCount(counts, severity);
            var text = $"{count} {severity}";
            var size = gfx.MeasureString(text, _fontXsBold);
            return size.Width + 6;
        }).ToArray();

        var totalBoxesWidth = boxWidths.Sum() + ((boxWidths.Length - 1) * 3);
        var startXShared = Margin + (TableWidth / 10.0 * 5) + (TableWidth / 10.0 * 2 - totalBoxesWidth) / 2;

        var xShared = startXShared;

        for (var i = 0; i < severities.Length; i++)
        {
            var severity = severities[i];
            var count = SeverityCount(counts, severity);
            var text = $"{count} {severity}";
            var width = boxWidths[i];
            var brush = new XSolidBrush(severityToColor[severity]);

            gfx.DrawRectangle(brush, xShared, yPoint + ((RowHeight - 16) / 2), width, 16);
            gfx.DrawString(text, _fontXsBold, XBrushes.White, new XRect(xShared, yPoint + ((RowHeight - 16) / 2), width, 16), XStringFormats.Center);

            xShared += width + 3;
        }
    }

    /// <summary>
    /// Maps the one-letter codes to counts; any other code counts as 0.
    /// </summary>
    private static int SeverityCount(VulnerabilityCountsRest counts, string severity) => severity switch
    {
        "C" => counts.Critical,
        "H" => counts.High,
        "M" => counts.Medium,
        "L" => counts.Low,
        "U" => counts.Unknown,
        _ => 0
    };

    /// <summary>
    /// Adds a page and rebinds graphics and formatter to it, since the old formatter would keep
    /// drawing on the old page. Unlike the scans path, it redraws the scan date and the
    /// connection/reference header, then sets the cursor to 150.
    /// </summary>
    private void StartFilesContinuationPage(PdfRenderState state, PdfSummary summary)
    {
        var pdfPage = state.Document.AddPage();
        state.CurrentPage = pdfPage;
        state.Gfx = XGraphics.FromPdfPage(pdfPage);
        state.Tf = new XTextFormatter(state.Gfx);

        DrawJalridexBranding(state.Gfx);
        DrawReportDate(state.Gfx, summary.ScannedOn);
        DrawStorageAndReference(state.Gfx, summary);

        state.YPoint = TopMargin + 55;
    }

    /// <summary>
    /// SBOM packages. Each package gets a three-column metadata grid, then a vulnerabilities table,
    /// then a separator line if another package follows. Page breaks can happen before a package,
    /// between grid rows, before and inside the vulnerabilities table, and after a package. Only
    /// the final page's footer is drawn here, because StartPackagesContinuationPage adds the footer
    /// to the page it leaves.
    /// </summary>
    public void AddDetailedPackagesTable(XGraphics gfx, PdfSbomInformation pdfSbomInformation)
    {
        if (gfx.PdfPage is null) return;

        // Tf starts unset; DrawPackageVulnerabilityTable assigns one for each page it draws on.
        var state = new PdfRenderState
        {
            Document = gfx.PdfPage.Owner,
            CurrentPage = gfx.PdfPage,
            Gfx = gfx,
            YPoint = _detailedTableStartY
        };

        var summary = pdfSbomInformation.Summary;
        var packages = pdfSbomInformation.Packages;

        for (var packageIndex = 0; packageIndex < packages.Count; packageIndex++)
        {
            var pdfPackage = packages[packageIndex];

            // Starts the package on a new page when fewer than 60 points remain above 780.
            if (state.YPoint + PackagesMinBlockHeight > PackagesMaxYPosition)
            {
                StartPackagesContinuationPage(state, summary);
            }

            DrawPackageMetadataGrid(state, summary, BuildPackageMetadataRows(pdfPackage));
            DrawPackageVulnerabilityTable(state, summary, pdfPackage.Package.Vulnerabilities);

            // The last package gets no separator.
            DrawPackageSeparator(state, packageIndex < packages.Count - 1);

            // Skipped after the last package, so no empty trailing page is added.
            if (state.YPoint + PackagesMinBlockHeight > PackagesMaxYPosition && packageIndex < packages.Count - 1)
            {
                StartPackagesContinuationPage(state, summary);
            }
        }

        DrawFooter(state.Gfx, state.CurrentPage);
    }

    /// <summary>
    /// Builds the 21 label/value pairs shown per package, in display order, with empty strings
    /// replaced by "-". Only Package Name (linked to the entry's Link) and Package URL carry a URL,
    /// which turns their cell blue and clickable.
    /// </summary>
    private static List<(string Label, string Value, string? Url)> BuildPackageMetadataRows(PdfPackage packageEntry)
    {
        var package = packageEntry.Package;
        var packageUrl = packageEntry.Link;
        // Custom labels are joined with commas, or "-" when null or empty.
        var customLabelsText = packageEntry.CustomLabels is { Count: > 0 }
            ? string.Join(", ", packageEntry.CustomLabels)
            : "-";

        // The capacity matches the 21 entries, which the three-column grid lays out as 7 rows.
        var rows = new List<(string Label, string Value, string? Url)>(21)
        {
            ("Package Name", string.IsNullOrEmpty(package.Name) ? "-" : package.Name,
                string.IsNullOrEmpty(packageUrl) ? null : packageUrl),
            ("Package Version", string.IsNullOrEmpty(package.Version) ? "-" : package.Version, null),
            ("Package Type",
                string.IsNullOrEmpty(package.PackageType) ? "-" : package.PackageType, null),
            ("Description", string.IsNullOrEmpty(package.Description) ? "-" : package.Description,
                null),
            ("Origin",
                string.IsNullOrEmpty(package.Ecosystem) ? "-" : package.Ecosystem, null),
            ("Group", string.IsNullOrEmpty(package.Group) ? "-" : package.Group, null),
            ("Supplier Name",
                string.IsNullOrEmpty(package.SupplierName) ? "-" : package.SupplierName, null),
            ("Release Date",
                package.ReleaseDate is null
                    ? "-"
                    : package.ReleaseDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                null),
            ("Latest Release", FormatLatestRelease(package.Latest), null),
            ("Patch Status", FormatPatchStatus(package.UpToDate, package.Latest?.Version), null),
            ("Update Frequency",
                string.IsNullOrEmpty(package.UpdateFrequency) ? "-" : package.UpdateFrequency, null),
            ("Dependencies", FormatDependencies(package.Dependencies), null),
            ("UID", string.IsNullOrEmpty(package.Uid) ? "-" : package.Uid, null),
            ("Package URL",
                string.IsNullOrEmpty(package.Url) ? "-" : package.Url,
                string.IsNullOrEmpty(package.Url) ? null : package.Url),
            ("Checksum Hashes", FormatHashes(package.Hashes), null),
            ("Licenses", FormatLicenseSummary(package.Licenses), null),
            ("Usage Restrictions", FormatUsageRestrictions(package.Licenses), null),
            ("Archive", FormatBooleanValue(package.Archive), null),
            ("Executable", FormatBooleanValue(package.Executable), null),
            ("Structured", FormatBooleanValue(package.Structured), null),
            ("Custom Labels", customLabelsText, null)
        };

        return rows;
    }

    /// <summary>
    /// Lays the metadata out three fields per row. For each row it wraps and measures the values
    /// and takes the tallest. If the row would pass 780 it first breaks to a new page, then draws
    /// the row and moves the cursor down.
    /// </summary>
    private void DrawPackageMetadataGrid(PdfRenderState state, PdfSummary summary, List<(string Label, string Value, string? Url)> metadataRows)
    {
        const int columnCount = 3;

        // 555 / 3 = 185 points per column; text gets 175 after 5 points of padding on each side.
        var gridColumnWidth = TableWidth / columnCount;
        const double cellPadding = ThinMargin / 2;
        // Approximate characters per line, used to force breaks inside long unbroken tokens such
        // as hashes.
        var maxTextLength = MeasureMaxTextLength(state.Gfx, _fontS, gridColumnWidth - TwoTimesMultiplier * cellPadding);

        // Label height comes from one sample label, and every label is drawn in a box of this
        // height.
        var labelHeight = state.Gfx.MeasureString("Package Name", _fontSBold).Height;
        var layout = new MetadataGridLayout(gridColumnWidth, cellPadding, labelHeight);

        for (var rowStart = 0; rowStart < metadataRows.Count; rowStart += columnCount)
        {
            // The last row can hold fewer than three fields; with the 21 fields built above, every
            // row is full.
            var fieldCount = Math.Min(columnCount, metadataRows.Count - rowStart);
            var wrappedValues = new string[fieldCount];
            var valueHeights = new double[fieldCount];

            for (var columnIndex = 0; columnIndex < fieldCount; columnIndex++)
            {
                wrappedValues[columnIndex] = WrapMetadataValue(metadataRows[rowStart + columnIndex].Value, maxTextLength);
                var availableWidth = new XRect(0, 0, gridColumnWidth - TwoTimesMultiplier * cellPadding, 1000);
                valueHeights[columnIndex] = _pdfBuilderHelper.MeasureTextHeight(wrappedValues[columnIndex], _fontS, availableWidth);
            }

            // Row height is the label plus the tallest value plus 15: label height L with values
            // 20 and 40 high gives L + 55.
            var gridRowHeight = labelHeight + valueHeights.Max() + 15;

            if (state.YPoint + gridRowHeight > PackagesMaxYPosition)
            {
                StartPackagesContinuationPage(state, summary);
            }

            var gridRow = new MetadataGridRow(metadataRows, rowStart, fieldCount, wrappedValues, valueHeights, gridRowHeight);
            DrawMetadataGridRow(state, gridRow, layout);

            state.YPoint += gridRowHeight;
        }
    }

    /// <summary>
    /// Draws a bordered row with vertical separators between cells, a bold label at the top of each
    /// cell and the wrapped value centred under it. Cells with a URL get blue text and a link over
    /// the whole cell.
    /// </summary>
    private void DrawMetadataGridRow(PdfRenderState state, MetadataGridRow row, MetadataGridLayout layout)
    {
        var gfx = state.Gfx;
        var yPoint = state.YPoint;

        gfx.DrawRectangle(XPens.LightGray, Margin, yPoint, TableWidth, row.GridRowHeight);

        for (var columnIndex = 0; columnIndex < row.FieldCount; columnIndex++)
        {
            var cellX = Margin + (columnIndex * layout.GridColumnWidth);

            // No line before the first cell; the outer rectangle provides its left edge.
            if (columnIndex > 0)
            {
                gfx.DrawLine(XPens.LightGray, cellX, yPoint, cellX, yPoint + row.GridRowHeight);
            }

            var metadataRow = row.Rows[row.FieldRowStart + columnIndex];
            var label = metadataRow.Label;
            var url = metadataRow.Url;

            gfx.DrawString(label, _fontSBold, _textBrush,
                new XRect(cellX + layout.CellPadding, yPoint + layout.CellPadding, layout.GridColumnWidth - (2 * layout.CellPadding), layout.LabelHeight),
                XStringFormats.TopLeft);

            // A fresh formatter per cell keeps centre alignment without touching the state's
            // formatter.
            var valueFormatter = new XTextFormatter(gfx) { Alignment = XParagraphAlignment.Center };
            var valueBrush = url != null ? BlueBrush : _textBrush;
            // The value starts 2 × padding (10 points) under the label and gets its measured
            // height plus 5.
            var valueRect = new XRect(cellX + layout.CellPadding, yPoint + layout.LabelHeight + (2 * layout.CellPadding),
                layout.GridColumnWidth - (2 * layout.CellPadding), row.ValueHeights[columnIndex] + layout.CellPadding);
            valueFormatter.DrawString(row.WrappedValues[columnIndex], _fontS, valueBrush, valueRect);

            if (url == null)
            {
                continue;
            }

            // The whole cell, label included, is clickable, with Y flipped into the page's
            // bottom-based PDF coordinates.
            var pageHeight = gfx.PdfPage?.Height.Value ?? 0;
            var cellRect = new XRect(cellX, yPoint, layout.GridColumnWidth, row.GridRowHeight);
            var bottomLeft = new XPoint(cellRect.Left, pageHeight - cellRect.Bottom);
            var topRight = new XPoint(cellRect.Right, pageHeight - cellRect.Top);
            var linkRect = new PdfRectangle(bottomLeft, topRight);

            var annotation = PdfLinkAnnotation.CreateWebLink(linkRect, url);
            gfx.PdfPage?.Annotations.Add(annotation);
        }
    }

    /// <summary>
    /// Draws a "Vulnerabilities" title band and six column headers, then one row per vulnerability,
    /// or a single "-" row when the list is null or empty. Before the title it checks that title,
    /// header and one empty row fit. Before each row it checks the row fits; otherwise it continues
    /// on a new page with the title and headers repeated.
    /// </summary>
    private void DrawPackageVulnerabilityTable(PdfRenderState state, PdfSummary summary, List<global::Mddso.Common.Models.Packages.Cve>? vulnerabilities)
    {
        const double emptyRowHeight = 14;

        // 10 points of space between the metadata grid and this table.
        state.YPoint += ThinMargin;

        // The formatter must be recreated after every page switch, because it is tied to the
        // graphics it was built with.
        state.Tf = new XTextFormatter(state.Gfx) { Alignment = XParagraphAlignment.Center };
        const double tableX = Margin;
        // Six equal columns of 555 / 6 = 92.5 points; the character limit is measured on 88.5,
        // leaving 2 points each side.
        const double colWidth = TableWidth / 6;
        var headerHeight = state.Gfx.MeasureString("Severity", _fontXs).Height + 5;
        var maxItemLength = MeasureMaxTextLength(state.Gfx, _fontXs, colWidth - 4);

        var titleHeight = state.Gfx.MeasureString(VulnerabilitiesLabel, _fontSBold).Height + 5;

        // A new page is started if the title, header and one 14-point row would cross 780.
        if (state.YPoint + titleHeight + headerHeight + emptyRowHeight > PackagesMaxYPosition)
        {
            StartPackagesContinuationPage(state, summary);
            state.Tf = new XTextFormatter(state.Gfx) { Alignment = XParagraphAlignment.Center };
        }

        DrawVulnerabilityTableTitle(state, tableX, colWidth, headerHeight, titleHeight, 6);

        // Rows start below the header. The title height is added to state.YPoint but the header
        // height is not, hence the explicit offset.
        var currentRowY = state.YPoint + headerHeight;

        if (vulnerabilities is { Count: > 0 })
        {
            foreach (var vulnerability in vulnerabilities)
            {
                var rowHeight = MeasureVulnerabilityRowHeight(vulnerability, maxItemLength);

                // The fit check uses the estimate from MeasureVulnerabilityRowHeight, not a
                // measured text height.
                if (currentRowY + rowHeight > PackagesMaxYPosition)
                {
                    StartPackagesContinuationPage(state, summary);
                    state.Tf = new XTextFormatter(state.Gfx) { Alignment = XParagraphAlignment.Center };

                    DrawVulnerabilityTableTitle(state, tableX, colWidth, headerHeight, titleHeight, 6);
                    currentRowY = state.YPoint + headerHeight;
                }

                DrawVulnerabilityRow(state.Tf, vulnerability, tableX, currentRowY, colWidth, rowHeight, maxItemLength);
                currentRowY += rowHeight;
            }
        }
        else
        {
            state.Gfx.DrawString("-", _fontXs, _textBrush, new XRect(tableX, currentRowY, TableWidth, emptyRowHeight), XStringFormats.Center);
            currentRowY += emptyRowHeight;
        }

        // Leaves 5 points below the table before the separator or the next package.
        state.YPoint = currentRowY + 5;
    }

    /// <summary>
    /// Estimates a row's height from character counts at 14 points per line. Extra lines are added
    /// when the longest of fixed version, CWEs, aliases or id exceeds the per-line limit: with a
    /// limit of 20 and a longest value of 45, ceil(25 / 20) = 2 extra lines give 14 + 28 = 42.
    /// </summary>
    private static double MeasureVulnerabilityRowHeight(global::Mddso.Common.Models.Packages.Cve vulnerability, int maxVulnerabilityItemLength)
    {
        const double vulnerabilityRowHeight = 14;

        var fixedVersionLength = vulnerability.FixedVersion?.Length ?? 0;
        // Missing CWEs count as "-" here, matching how DrawVulnerabilityRow prints them.
        var formattedCwes = string.Join(", ", vulnerability.Cwes ?? new[] { "-" });
        var formattedAliases = vulnerability.Aliases is { Count: > 0 }
            ? string.Join(", ", vulnerability.Aliases)
            : "-";
        var rowHeight = vulnerabilityRowHeight;

        var maxContentLength = new[]
        {
            fixedVersionLength,
            formattedCwes.Length,
            formattedAliases.Length,
            vulnerability.Id.Length
        }.Max();

        if (maxContentLength > maxVulnerabilityItemLength)
        {
            var additionalLines = Math.Ceiling((double)(maxContentLength - maxVulnerabilityItemLength) / maxVulnerabilityItemLength);
            rowHeight += additionalLines * vulnerabilityRowHeight;
        }

        return rowHeight;
    }

    /// <summary>
    /// Draws the gray title band and moves the cursor below it, then draws the column headers at
    /// the new cursor without moving it further.
    /// </summary>
    private void DrawVulnerabilityTableTitle(PdfRenderState state, double tableX, double colWidth, double headerHeight, double titleHeight, int columnCount)
    {
        var gfx = state.Gfx;
        gfx.DrawRectangle(_headerBrush, Margin, state.YPoint, TableWidth, titleHeight);
        gfx.DrawString(VulnerabilitiesLabel, _fontSBold, _textBrush, new XRect(Margin, state.YPoint, TableWidth, titleHeight), XStringFormats.Center);
        state.YPoint += titleHeight;

        DrawVulnerabilityHeaders(gfx, tableX, state.YPoint, colWidth, headerHeight, columnCount);
    }

    /// <summary>
    /// A line across the table width, followed by 10 points of space.
    /// </summary>
    private static void DrawPackageSeparator(PdfRenderState state, bool hasMorePackages)
    {
        if (!hasMorePackages)
        {
            return;
        }

        state.Gfx.DrawLine(XPens.LightGray, Margin, state.YPoint, Margin + TableWidth, state.YPoint);
        state.YPoint += RowHeight / 2;
    }

    /// <summary>
    /// Finishes the current page with a footer, adds a page and rebinds the graphics. It then
    /// redraws branding, scan date and header and resets the cursor to 150. It does not replace
    /// state.Tf, so callers that draw through the formatter must recreate it.
    /// </summary>
    private void StartPackagesContinuationPage(PdfRenderState state, PdfSummary summary)
    {
        DrawFooter(state.Gfx, state.CurrentPage);

        var pdfPage = state.Document.AddPage();

        state.CurrentPage = pdfPage;
        state.Gfx = XGraphics.FromPdfPage(pdfPage);

        DrawJalridexBranding(state.Gfx);
        DrawReportDate(state.Gfx, summary.ScannedOn);
        DrawStorageAndReference(state.Gfx, summary);
        state.YPoint = TopMargin + 55;
    }

    /// <summary>
    /// Characters per line, estimated from the width of "c" alone, so text with wider letters wraps
    /// sooner. 175 points with a "c" width of 3.5 give 50.
    /// </summary>
    private static int MeasureMaxTextLength(XGraphics gfx, XFont font, double availableWidth)
    {
        var singleCharWidth = gfx.MeasureString("c", font).Width;
        return (int)(availableWidth / singleCharWidth);
    }

    /// <summary>
    /// One entry per hash that has a SHA-256 value, separated by newlines. Hashes without one are
    /// dropped, and if none are left the result is "-".
    /// </summary>
    private static string FormatHashes(IEnumerable<global::Mddso.Common.Models.Hash>? hashes)
    {
        var formattedHashes = (hashes ?? Array.Empty<global::Mddso.Common.Models.Hash>())
            .Select(FormatHashEntry)
            .Where(entry => entry.Length > 0)
            .ToList();

        return formattedHashes.Count > 0
            ? string.Join("\n", formattedHashes)
            : "-";
    }

    /// <summary>
    /// Puts the file name, when present, on its own line above "SHA-256: &lt;value&gt;".
    /// </summary>
    private static string FormatHashEntry(global::Mddso.Common.Models.Hash hash)
    {
        if (string.IsNullOrEmpty(hash.Sha256))
        {
            return string.Empty;
        }

        var sha256Entry = $"SHA-256: {hash.Sha256}";
        return string.IsNullOrEmpty(hash.FileName)
            ? sha256Entry
            : $"{hash.FileName}\n{sha256Entry}";
    }

    /// <summary>
    /// Three-way display: null is "N/A", so missing data reads differently from false.
    /// </summary>
    private static string FormatBooleanValue(bool? value) =>
        value is null ? "N/A" : value.Value ? "Yes" : "No";

    /// <summary>
    /// Lists allowed licenses first, then blocked ones, tagging each with its disposition. A null
    /// set or list yields nothing.
    /// </summary>
    private static IEnumerable<(global::Mddso.Common.Models.LicenseInfo License, string Disposition)> EnumerateLicenses(
        global::Mddso.Common.Models.Licenses? licenses)
    {
        foreach (var license in licenses?.Allowed ?? Array.Empty<global::Mddso.Common.Models.LicenseInfo>())
        {
            yield return (license, "allowed");
        }

        foreach (var license in licenses?.Blocked ?? Array.Empty<global::Mddso.Common.Models.LicenseInfo>())
        {
            yield return (license, "blocked");
        }
    }

    /// <summary>
    /// Each license appears as "id (category, disposition)", or "id (disposition)" without a
    /// category, joined by "; ".
    /// </summary>
    private static string FormatLicenseSummary(global::Mddso.Common.Models.Licenses? licenses)
    {
        var summaries = EnumerateLicenses(licenses)
            .Select(entry => FormatLicenseEntry(entry.License, entry.Disposition))
            .ToList();

        return summaries.Count > 0 ? string.Join("; ", summaries) : "-";
    }

    private static string FormatLicenseEntry(global::Mddso.Common.Models.LicenseInfo license, string disposition)
    {
        var detail = string.IsNullOrEmpty(license.Category)
            ? disposition
            : $"{license.Category}, {disposition}";
        return $"{license.Id} ({detail})";
    }

    /// <summary>
    /// Collects the usage restrictions of all listed licenses. The license id is prefixed only when
    /// more than one license is listed, counting licenses without restrictions.
    /// </summary>
    private static string FormatUsageRestrictions(global::Mddso.Common.Models.Licenses? licenses)
    {
        var restricted = EnumerateLicenses(licenses)
            .Select(entry => entry.License)
            .ToList();

        var restrictions = restricted
            .Select(license => FormatLicenseRestriction(license, restricted.Count > 1))
            .Where(text => text != null)
            .ToList();

        return restrictions.Count > 0 ? string.Join("; ", restrictions) : "-";
    }

    /// <summary>
    /// Builds "Permissions: … | Conditions: … | Limitations: …" from the non-empty parts. It
    /// returns null when the license has no restriction or every part is empty, so the license is
    /// left out of the list.
    /// </summary>
    private static string? FormatLicenseRestriction(global::Mddso.Common.Models.LicenseInfo license, bool includeId)
    {
        var restriction = license.UsageRestriction;
        if (restriction is null)
        {
            return null;
        }

        var sections = new List<string>();
        if (restriction.Permissions?.Any() == true)
        {
            sections.Add($"Permissions: {string.Join(", ", restriction.Permissions)}");
        }

        if (restriction.Conditions?.Any() == true)
        {
            sections.Add($"Conditions: {string.Join(", ", restriction.Conditions)}");
        }

        if (restriction.Limitations?.Any() == true)
        {
            sections.Add($"Limitations: {string.Join(", ", restriction.Limitations)}");
        }

        if (sections.Count == 0)
        {
            return null;
        }

        var description = string.Join(" | ", sections);
        return includeId ? $"{license.Id}: {description}" : description;
    }

    /// <summary>
    /// True gives "Up to date". Otherwise a known latest version gives "Update available:
    /// &lt;version&gt;", and nothing known gives "-". False and null behave the same.
    /// </summary>
    private static string FormatPatchStatus(bool? upToDate, string? latestVersion) =>
        upToDate == true
            ? "Up to date"
            : !string.IsNullOrEmpty(latestVersion)
                ? $"Update available: {latestVersion}"
                : "-";

    /// <summary>
    /// Returns the version with its release date as yyyy-MM-dd when the date parses, or with the
    /// raw date text when it does not. With no date given, it returns just the version.
    /// </summary>
    private static string FormatLatestRelease(global::Mddso.Common.Models.LatestPackageInfo? latest)
    {
        if (string.IsNullOrEmpty(latest?.Version))
        {
            return "-";
        }

        if (string.IsNullOrWhiteSpace(latest.ReleaseDate))
        {
            return latest.Version;
        }

        var formattedDate = DateTimeOffset.TryParse(latest.ReleaseDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)
            ? parsed.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            : latest.ReleaseDate;
        return $"{latest.Version} ({formattedDate})";
    }

    /// <summary>
    /// Dependency names are joined by commas, skipping empty names. Null or no names gives "-".
    /// </summary>
    private static string FormatDependencies(IEnumerable<global::Mddso.Common.Models.Dependency>? dependencies)
    {
        var names = dependencies
            ?.Select(dependency => dependency.PackageName)
            .Where(name => !string.IsNullOrEmpty(name))
            .ToList();

        return names is { Count: > 0 }
            ? string.Join(", ", names)
            : "-";
    }

    /// <summary>
    /// Keeps existing line breaks and spaces and splits only tokens longer than maxChars, leaving
    /// the rest to the formatter's own wrapping. Short values are returned untouched.
    /// </summary>
    private static string WrapMetadataValue(string value, int maxChars)
    {
        if (string.IsNullOrEmpty(value) || value.Length <= maxChars)
        {
            return value;
        }

        var wrapped = value
            .Split('\n')
            .Select(line => string.Join(" ", line
                .Split(' ')
                .Select(token => token.Length > maxChars ? InsertLineBreaks(token, maxChars) : token)));

        return string.Join("\n", wrapped);
    }

    // NOTE: This method inserts a break line when a continuous text exceeds the maximum size per line
    private static string InsertLineBreaks(string input, int chunkSize)
    {
        // Cuts the input into chunks of chunkSize. A newline goes before a chunk only when neither
        // it nor the second half of the previous chunk contains a comma or space. "abcdefghij"
        // with size 4 becomes "abcd\nefgh\nij".
        if (string.IsNullOrEmpty(input) || input.Length <= chunkSize)
        {
            return input;
        }

        var sb = new StringBuilder();
        var lastChunk = "";

        for (var i = 0; i < input.Length; i += chunkSize)
        {
            // Insert a new line when the content is single long text (does not contain , or a space) and not at the start
            var chunk = input.AsSpan(i, Math.Min(chunkSize, input.Length - i));

            if (i > 0 && !chunk.Contains(',') && !chunk.Contains(' ') &&
                !lastChunk.Contains(',') && !lastChunk.Contains(' '))
            {
                sb.Append('\n');
            }

            sb.Append(chunk);
            var respectiveChunk = chunk.ToString();
            var half = chunk.Length / 2;

            // Only the second half of the chunk is remembered, so a separator early in the
            // previous chunk does not suppress the next break.
            lastChunk = respectiveChunk.Substring(half, respectiveChunk.Length - half);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Draws the header band and six titles. DrawVulnerabilityTableTitle calls it on every page the
    /// table spans.
    /// </summary>
    private void DrawVulnerabilityHeaders(XGraphics gfx, double tableX, double tableY, double colWidth, double headerHeight, int columnCount)
    {
        var headerWidth = colWidth * columnCount;

        gfx.DrawRectangle(_headerBrush, tableX, tableY, headerWidth, headerHeight);

        gfx.DrawString("Id", _fontXs, _textBrush, new XRect(tableX, tableY, colWidth, headerHeight), XStringFormats.Center);
        gfx.DrawString("Severity", _fontXs, _textBrush, new XRect(tableX + colWidth, tableY, colWidth, headerHeight), XStringFormats.Center);
        gfx.DrawString("Fixed Version", _fontXs, _textBrush, new XRect(tableX + (2 * colWidth), tableY, colWidth, headerHeight), XStringFormats.Center);
        gfx.DrawString("CWEs", _fontXs, _textBrush, new XRect(tableX + (3 * colWidth), tableY, colWidth, headerHeight), XStringFormats.Center);
        gfx.DrawString("Aliases", _fontXs, _textBrush, new XRect(tableX + (4 * colWidth), tableY, colWidth, headerHeight), XStringFormats.Center);
        gfx.DrawString("EPSS Score", _fontXs, _textBrush, new XRect(tableX + (5 * colWidth), tableY, colWidth, headerHeight), XStringFormats.Center);
    }

    /// <summary>
    /// Draws one row with the state's centre-aligned formatter. Fixed version, CWEs and aliases get
    /// forced breaks; id, severity and EPSS are drawn as they are.
    /// </summary>
    private void DrawVulnerabilityRow(
        XTextFormatter tf, global::Mddso.Common.Models.Packages.Cve vulnerability,
        double tableX, double rowY, double colWidth, double rowHeight, int maxItemLength)
    {
        var fixedVersion = InsertLineBreaks(vulnerability.FixedVersion ?? "-", maxItemLength);
        var cwes = InsertLineBreaks(string.Join(", ", vulnerability.Cwes ?? new[] { "-" }), maxItemLength);
        var aliases = vulnerability.Aliases is { Count: > 0 }
            ? InsertLineBreaks(string.Join(", ", vulnerability.Aliases), maxItemLength)
            : "-";

        // The EPSS score is shown with five decimals, or "-" when absent.
        var epss = vulnerability.Epss?.Score is not null
            ? $"{vulnerability.Epss.Score:F5}"
            : "-";

        tf.DrawString(vulnerability.Id, _fontXs, _textBrush, new XRect(tableX, rowY, colWidth, rowHeight));
        tf.DrawString(vulnerability.Severity.ToString(), _fontXs, _textBrush, new XRect(tableX + colWidth, rowY, colWidth, rowHeight));
        tf.DrawString(fixedVersion, _fontXs, _textBrush, new XRect(tableX + (2 * colWidth), rowY, colWidth, rowHeight));
        tf.DrawString(cwes, _fontXs, _textBrush, new XRect(tableX + (3 * colWidth), rowY, colWidth, rowHeight));
        tf.DrawString(aliases, _fontXs, _textBrush, new XRect(tableX + (4 * colWidth), rowY, colWidth, rowHeight));
        tf.DrawString(epss, _fontXs, _textBrush, new XRect(tableX + (5 * colWidth), rowY, colWidth, rowHeight));
    }

    /// <summary>
    /// Mutable page cursor shared by the files and packages helpers. The page, its graphics and its
    /// formatter are swapped together on each page break. YPoint is the top-based Y where the next
    /// element goes.
    /// </summary>
    private sealed class PdfRenderState
    {
        public required PdfDocument Document { get; init; }
        public required PdfPage CurrentPage { get; set; }
        public required XGraphics Gfx { get; set; }
        /// <summary>
        /// Optional because the packages path creates its formatter per table page rather than up
        /// front.
        /// </summary>
        public XTextFormatter? Tf { get; set; }
        public double YPoint { get; set; }
    }

    /// <summary>
    /// Values fixed for one whole grid: column width, padding and label height.
    /// </summary>
    private readonly record struct MetadataGridLayout(double GridColumnWidth, double CellPadding, double LabelHeight);

    /// <summary>
    /// One grid row: the full metadata list and the slice from FieldRowStart of length FieldCount
    /// to draw, plus the already computed wrapped texts, their heights and the row height.
    /// </summary>
    private readonly record struct MetadataGridRow(
        List<(string Label, string Value, string? Url)> Rows,
        int FieldRowStart,
        int FieldCount,
        string[] WrappedValues,
        double[] ValueHeights,
        double GridRowHeight);
}
