/*
 * Maps an RPC response's result type to an MVC object result with the matching HTTP status, and
 * keeps the whole response as the body.
 */
using Microsoft.AspNetCore.Mvc;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Extensions;

internal static class RpcResponseExtensions
{
    internal static ActionResult<RpcResponse> ToActionResult(this RpcResponse response)
    {
        // Ok gives 200, NotFound 404, BadRequest 400 and Error 500. Any other result value throws
        // ArgumentOutOfRangeException, quoting the response message.
        ObjectResult actionResult = response.Result switch
        {
            RpcResponse.ResultType.Ok => new OkObjectResult(response) { StatusCode = StatusCodes.Status200OK },
            RpcResponse.ResultType.NotFound => new NotFoundObjectResult(response) { StatusCode = StatusCodes.Status404NotFound },
            RpcResponse.ResultType.BadRequest => new BadRequestObjectResult(response),
            RpcResponse.ResultType.Error => new ObjectResult(response) { StatusCode = StatusCodes.Status500InternalServerError },
            _ => throw new ArgumentOutOfRangeException($"Error occurred on the following request {response.ResponseMessage}"),
        };
        return actionResult;
    }
}
