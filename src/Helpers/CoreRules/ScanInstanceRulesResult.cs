/*
 * Outcome of fetching rules from a scan instance: a result kind, a message on failures, and the
 * rules on success.
 */
using Jalridex.Mddso.Api.Dtos.MdCore;
using System.Collections.Generic;

namespace Jalridex.Mddso.Api.Helpers.CoreRules;

public sealed class ScanInstanceRulesResult
{
    public required ResultType Result { get; init; }
    public string? Message { get; init; }
    public IEnumerable<MdCoreRuleDto>? Rules { get; init; }

    public enum ResultType
    {
        Success,
        HttpRequestError,
        ErrorScanInstanceHasNoUrl,
    }
}
