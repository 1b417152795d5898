/*
 * Maps a handler response's result type to an MVC ObjectResult with the response as body and
 * status 200, 404, 400, 500 or 207 respectively.
 */
using Microsoft.AspNetCore.Mvc;
using Jalridex.Mddso.Api.Mediator;

namespace Jalridex.Mddso.Api.Helpers;

internal static class ObjectResultHelper
{
    /// <summary>
    /// Any result type not listed throws ArgumentOutOfRangeException, naming currentRequest in the
    /// message.
    /// </summary>
    public static ObjectResult GetObjectResult(HandlerResponse response, string currentRequest) => response.Result switch
    {
        HandlerResponse.ResultType.Success => new OkObjectResult(response),
        HandlerResponse.ResultType.NotFound => new NotFoundObjectResult(response),
        HandlerResponse.ResultType.Error => new BadRequestObjectResult(response),
        HandlerResponse.ResultType.InternalError => new ObjectResult(response) { StatusCode = 500 },
        HandlerResponse.ResultType.MultiStatus => new ObjectResult(response) { StatusCode = 207 },
        _ => throw new ArgumentOutOfRangeException(nameof(response), $"Error occurred on the following request: {currentRequest}")
    };
}
