namespace Jalridex.Mddso.Api.Mediator.Export.Csv;

/// <summary>
/// The stream belongs to the caller, who must dispose it.
/// </summary>
public class GenerateSbomCsvCommandResponse : HandlerResponse
{
    public required string FileName { get; init; }

    public required Stream CsvContent { get; init; }
}
