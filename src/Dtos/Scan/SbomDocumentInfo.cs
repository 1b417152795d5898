/*
 * Optional author name, author tool and timestamp describing an SBOM document, all kept as
 * nullable strings.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Scan;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public class SbomDocumentInfo
{
    public string? AuthorName { get; init; }

    public string? AuthorTool { get; init; }

    public string? Timestamp { get; init; }
}
