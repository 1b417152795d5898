/*
 * Returned from a mediator handler, carrying a package's id, ecosystem, an update command and a
 * message.
 */
using Jalridex.Mddso.Api.Mediator;

namespace Jalridex.Mddso.Api.Dtos.Packages;

public sealed class GetPackageUpdateInstructionsDtoResponse : HandlerResponse
{
    public string PackageId { get; init; }
    public string Ecosystem { get; init; }
    public string Command { get; init; }
    public string Message { get; init; }
}
