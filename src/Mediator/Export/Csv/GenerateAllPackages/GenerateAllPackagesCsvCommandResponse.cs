/*
 * Result of the all-packages export: a sanitized file name and the CSV stream.
 */
namespace Jalridex.Mddso.Api.Mediator.Export.Csv.GenerateAllPackages;

public class GenerateAllPackagesCsvCommandResponse : HandlerResponse
{
    public required string FileName { get; init; }
    public required Stream CsvContent { get; init; }
}
