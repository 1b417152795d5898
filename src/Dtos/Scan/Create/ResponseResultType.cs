using Jalridex.Mddso.Api.Mediator;

namespace Jalridex.Mddso.Api.Dtos.Scan.Create;

/// <summary>
/// The outcomes a scan-creation response (<see cref="Models.ScanResponse"/>) can carry, named for
/// code outside the handler-response hierarchy; each is the matching
/// <see cref="HandlerResponse.ResultType"/> value.
/// </summary>
internal static class ResponseResultType
{
    public const HandlerResponse.ResultType Success = HandlerResponse.ResultType.Success;

    public const HandlerResponse.ResultType Error = HandlerResponse.ResultType.Error;

    public const HandlerResponse.ResultType NotFound = HandlerResponse.ResultType.NotFound;

    public const HandlerResponse.ResultType InternalError = HandlerResponse.ResultType.InternalError;

    public const HandlerResponse.ResultType MultiStatus = HandlerResponse.ResultType.MultiStatus;
}
