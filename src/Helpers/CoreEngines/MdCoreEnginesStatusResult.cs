/*
 * Bundles a status outcome kind, a list of engines and an optional message, built through a
 * success factory or a failure factory.
 */
using Jalridex.Mddso.Api.Dtos.MdCore;

namespace Jalridex.Mddso.Api.Helpers.CoreEngines;

public sealed record MdCoreEnginesStatusResult(MdCoreEnginesStatusResult.ResultType Result,
    IReadOnlyList<MdCoreEngineDto> Engines, string? Message = null)
{
    public static MdCoreEnginesStatusResult Success(IReadOnlyList<MdCoreEngineDto> engines)
        => new(ResultType.Success, engines);
    /// <summary>
    /// Failure results carry an empty engine array, never null, so Engines can be enumerated
    /// without checking Result first.
    /// </summary>
    public static MdCoreEnginesStatusResult Failure(ResultType result, string message)
        => new(result, Array.Empty<MdCoreEngineDto>(), message);

    public enum ResultType
    {
        Success,
        ErrorScanInstanceHasNoUrl,
        HttpRequestError,
        DeserializationError
    }
}
