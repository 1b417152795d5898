/*
 * Export result holding the generated CSV stream and the file name to offer with it.
 */
using Jalridex.Mddso.Api.Domain.Http;

namespace Jalridex.Mddso.Api.Mediator.Export.Csv.GenerateAllCves;

public class GenerateAllCvesCsvCommandResponse : HandlerResponse
{
	public required string FileName { get; init; }
	public required Stream CsvContent { get; init; }
}
