/*
 * Update-instruction result; all four fields stay null unless the handler returns Success.
 */
namespace Jalridex.Mddso.Api.Mediator.Packages.GetPackageUpdateInstructions;

public class GetPackageUpdateInstructionsQueryResponse : HandlerResponse
{
    public string? PackageId { get; init; }
    public string? Ecosystem { get; init; }
    public string? Command { get; init; }
    public string? Message { get; init; }
}
