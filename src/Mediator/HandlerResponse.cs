using System.Runtime.Serialization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Jalridex.Mddso.Api.Mediator;

[Serializable]
public class HandlerResponse
{
    /// <summary>
    /// Internal so only this assembly can set the outcome; defaults to Success when a response is
    /// built without one.
    /// </summary>
    [DataMember]
    internal ResultType Result { get; init; } = ResultType.Success;

    [DataMember]
    public string? ResponseKey { get; init; }

    [DataMember]
    public string? ResponseMessage { get; init; }

    internal enum ResultType
    {
        /// <summary>
        /// Operation completed.
        /// Success result always corresponds to a HTTP 200 response.
        /// </summary>
        Success,

        /// <summary>
        /// Error identified within request, and the server couldn't handle it.
        /// ResultType.Error always corresponds to a HTTP 400 response.
        /// </summary>
        Error,

        /// <summary>
        /// Operation undone due to server issues.
        /// InternalError always corresponds to a HTTP 500 response.
        /// </summary>
        InternalError,

        /// <summary>
        /// Some or all of the requested resource could not be found.
        /// NotFound always corresponds to a HTTP 404 response.
        /// </summary>
        NotFound,

        /// <summary>
        /// Performed multiple actions in a single operation, some of which may have failed. 
        /// Regardless, enough information is returned to identify and handle the result of each and every action.
        /// MultiStatus always corresponds to a HTTP 207 response.
        /// </summary>
        MultiStatus,
    }
}

public static class HandlerResponseExtensions
{
    /// <summary>
    /// Maps a bus reply's result to a handler result by meaning; the two enums differ in members and order.
    /// </summary>
    internal static HandlerResponse.ResultType ToHandlerResultType(this RpcResponse.ResultType resultType) =>
        resultType switch
        {
            RpcResponse.ResultType.Success => HandlerResponse.ResultType.Success,
            RpcResponse.ResultType.NotFound => HandlerResponse.ResultType.NotFound,
            RpcResponse.ResultType.InternalError => HandlerResponse.ResultType.InternalError,
            _ => HandlerResponse.ResultType.Error
        };

    /// <summary>
    /// MultiStatus is not counted as failed, because part of its actions may have succeeded.
    /// </summary>
    internal static bool IsFailed(this HandlerResponse.ResultType resultType) =>
        resultType is
            HandlerResponse.ResultType.Error or
            HandlerResponse.ResultType.InternalError or
            HandlerResponse.ResultType.NotFound;

    internal static int MapToHttpStatusCode(this HandlerResponse.ResultType resultType)
    {
        // Must agree with ReturnStatusCodesForHandlerResponse; any unmapped value falls back to
        // 500 in both.
        return resultType switch
        {
            HandlerResponse.ResultType.Success => 200,
            HandlerResponse.ResultType.Error => 400,
            HandlerResponse.ResultType.InternalError => 500,
            HandlerResponse.ResultType.NotFound => 404,
            HandlerResponse.ResultType.MultiStatus => 207,
            _ => 500
        };
    }
    public static ActionResult ReturnStatusCodesForHandlerResponse<T>(
        this ControllerBase controller,
        T handlerResponse,
        Func<T, object?>? extractField = null)
        where T : HandlerResponse
    {
        // With no extractor the whole response becomes the body; with one, only its result is sent
        // on Success and MultiStatus.
        // The extractor runs only for those two results, so it may build a body that a failure lacks.
        object? Field() => extractField is not null ? extractField.Invoke(handlerResponse) : handlerResponse;

        // Failure results always send the full handler response as the body so ResponseKey and
        // ResponseMessage reach the client, whatever extractField returns.
        return handlerResponse.Result switch
        {
            HandlerResponse.ResultType.Success => Field() is var field && field is ActionResult result ? result : controller.Ok(field),
            HandlerResponse.ResultType.Error => controller.BadRequest(handlerResponse),
            HandlerResponse.ResultType.InternalError => controller.StatusCode(StatusCodes.Status500InternalServerError,
                handlerResponse),
            HandlerResponse.ResultType.NotFound => controller.NotFound(handlerResponse),
            HandlerResponse.ResultType.MultiStatus => controller.StatusCode(StatusCodes.Status207MultiStatus, Field()),
            _ => controller.StatusCode(StatusCodes.Status500InternalServerError, handlerResponse)
        };
    }
}
