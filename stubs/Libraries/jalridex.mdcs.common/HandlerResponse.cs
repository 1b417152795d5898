// Stand-in for the maker's shared common library (jalridex.mdcs.common): REST, JSON and MediatR response helpers.
using System.Runtime.Serialization;

namespace jalridex.mdcs.common;

/// <summary>
/// Base of the library's MediatR responses: an outcome, a message key and a message.
/// </summary>
[Serializable]
public class HandlerResponse
{
    [DataMember]
    public ResultType Result { get; init; } = ResultType.Success;

    [DataMember]
    public string? ResponseKey { get; init; }

    [DataMember]
    public string? ResponseMessage { get; init; }

    public enum ResultType
    {
        Success,
        Error,
        InternalError,
        NotFound,
        BadRequest,
    }
}
