/*
 * Carries one scan's composite and one of its files, with that file's scan result, to the MediatR
 * handler that writes an audit entry for the file and returns an RpcResponse.
 */
using MediatR;
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Jalridex.Mddso.Api.Models;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Scans.ProcessScannedFile;

public class ProcessScannedFileRequest : IRequest<RpcResponse>
{
   public required ScanCompositeBase.ScanComposite Scan { get; init; } 
   public required FileWithScanResult File { get; init; } 
}
