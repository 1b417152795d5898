namespace Jalridex.Mddso.Api.Mediator.Export.Csv;

/// <summary>
/// The stream belongs to the caller, who must dispose it.
/// </summary>
public class GenerateSbomCsvCommandResponse : HandlerResponse
{
    public required string FileName { get; init; }

    /// <summary>
    /// The file's body; left out of a failure's JSON body (a stream has no JSON form, and a required
    /// member cannot be left out).
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public Stream CsvContent { get; init; } = Stream.Null;
}
