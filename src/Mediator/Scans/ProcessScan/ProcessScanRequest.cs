/*
 * MediatR request asking ProcessScanHandler to tally one scan's file results into an audit log.
 */
using Mddso.Common.Data.Composites;
using MediatR;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Scans.ProcessScan;

public class ProcessScanRequest : IRequest<RpcResponse>
{
    /// <summary>
    /// Id selects the file rows; ScanningState stands unless every file failed.
    /// </summary>
    public required ScanCompositeBase.ScanComposite Scan { get; init; }
}
