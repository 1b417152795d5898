/*
 * Request to export all current CVEs as CSV; an empty Severities list exports every severity.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Mediator.Export.Csv.GenerateAllCves;

public class GenerateAllCvesCsvCommandRequest : IRequest<GenerateAllCvesCsvCommandResponse>
{
	public required List<Severity> Severities { get; init; }
}
