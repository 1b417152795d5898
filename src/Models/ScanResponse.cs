/*
 * Handler response carrying lists of scan ids and failed operations; either list may be null.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Jalridex.Mddso.Api.Mediator;

namespace Jalridex.Mddso.Api.Models;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public class ScanResponse : HandlerResponse
{
    public List<string>? ScanIdList { get; init; }
    public List<string>? FailedOperations { get; init; }
}
