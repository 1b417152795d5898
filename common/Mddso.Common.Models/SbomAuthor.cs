namespace Mddso.Common.Models;

/// <summary>
/// Who produced an SBOM document: the organisation and the tool.
/// </summary>
public class SbomAuthor
{
    public string? Name { get; set; }

    public string? Tool { get; set; }
}
