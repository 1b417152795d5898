// Stand-in for the maker's event-bus library (jalridex.mdss.eventbus.common). Minimal version written by helper `core`; owner: helper `bus`.
namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Reply of an RPC over the event bus.
/// </summary>
[Serializable]
public class RpcResponse
{
    public ResultType Result { get; init; }
    public string? ResponseKey { get; init; }
    public string? ResponseMessage { get; init; }
    public List<string>? ResponseMessageParams { get; init; }

    /// <summary>
    /// Outcome of an RPC. Several names are aliases of the same value.
    /// </summary>
    public enum ResultType
    {
        Success = 0,
        Ok = Success,
        SUCCESS = Success,
        Error = 1,
        Fail = Error,
        Failure = Error,
        Failed = Error,
        FAIL = Error,
        NotFound = 2,
        NOT_FOUND = NotFound,
        InternalError = 3,
        BadRequest = 4
    }
}
