/*
 * Response body with a key and a message. Success and Error build a new instance on each access,
 * so a caller can change the settable key and message without affecting other callers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
namespace Jalridex.Mddso.Api.Models;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public class RestResponse
{
    /// <summary>
    /// This is internal, so only this assembly sets or reads it; the InternalError and NotFound
    /// kinds have no preset here.
    /// </summary>
    internal ResultType Result { get; init; }
    
    public required string ResponseKey { get; set; }
    
    public required string ResponseMessage { get; set; }

    internal static RestResponse Success => new()
    {
        Result = ResultType.Success, ResponseKey = "REST_API_MSG_SUCCESS", ResponseMessage = "Successful request"
    };
    
    internal static RestResponse Error => new()
    {
        Result = ResultType.Error, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "An error occurred"
    };
    
    /// <summary>
    /// Represents the type of result.
    /// </summary>
    internal enum ResultType
    {
        Success,
        Error,
        InternalError,
        NotFound
    }
}
