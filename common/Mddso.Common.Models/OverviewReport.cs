namespace Mddso.Common.Models;

/// <summary>
/// The SBOM document of a file: source-code packages (Packages) and, for container images, the packages
/// added by each build step (Steps). Timestamp is as the engine writes it (ISO 8601).
/// </summary>
public class OverviewReport
{
    public SbomAuthor? Author { get; set; }

    public string? Timestamp { get; set; }

    public List<SourceCodePackage>? Packages { get; set; }

    public List<SbomStep>? Steps { get; set; }
}
