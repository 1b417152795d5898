// Stand-in for the maker's event-bus library (jalridex.mdss.eventbus.common): base of every RPC reply.
namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Base of every reply to a bus RPC. Replies travel as JSON of their concrete type and are read
/// into the type the caller asks for.
/// </summary>
[Serializable]
public class RpcResponse
{
    public ResultType Result { get; init; }

    public string? ResponseKey { get; init; }

    public string? ResponseMessage { get; init; }

    /// <summary>
    /// Values to place into the localized text named by ResponseKey.
    /// </summary>
    public Dictionary<string, string>? ResponseMessageParams { get; init; }

    /// <summary>
    /// Outcome of an RPC. Callers spell the same outcome several ways (Ok/Success/SUCCESS,
    /// Error/Fail/FAIL/Failure/Failed, NotFound/NOT_FOUND), so those names are aliases of one value:
    /// a reply built with one spelling compares equal to every other.
    /// </summary>
    public enum ResultType
    {
        Success = 0,
        Ok = Success,
        SUCCESS = Success,

        Error = 1,
        Fail = Error,
        FAIL = Error,
        Failure = Error,
        Failed = Error,

        NotFound = 2,
        NOT_FOUND = NotFound,

        InternalError = 3,

        BadRequest = 4
    }
}
