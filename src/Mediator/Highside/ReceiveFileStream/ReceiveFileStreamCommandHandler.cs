/*
 * Receives a file stream sent from the lowside and hands it to the forwarding command for the
 * highside storage mapped to the lowside storage name. It checks, in order, that a global highside
 * configuration exists, that a valid configuration maps the storage name, that the target storage
 * exists and that credentials exist for it. The first failing check is recorded through the
 * transfer tracker and returned as Error or NotFound. Once all checks pass, it marks the step
 * ongoing, initializes the transfer status, sends the forward command, records success or failure,
 * and echoes the forward result.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MediatR;
using mddso.common.grpc;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Classes;
using Mddso.Common.Data.Entities;
using Mddso.Common.Events;
using Mddso.Common.Services.Classes;
using Mddso.Common.Services.Interfaces;

namespace Jalridex.Mddso.Api.Mediator.Highside.ReceiveFileStream;

public class ReceiveFileStreamCommandHandler(
    IHighsideConfigService highsideConfigService,
    IStorageClient storageClient,
    IDnsResolver dnsResolver,
    ICrossDomainTransferTracker transferTracker,
    IMediator mediator,
    IEventBusTenantProvider tenantProvider,
    ILogger<ReceiveFileStreamCommandHandler> logger
) : IRequestHandler<ReceiveFileStreamCommandRequest, ReceiveFileStreamCommandResponse>
{
    public async Task<ReceiveFileStreamCommandResponse> Handle(
        ReceiveFileStreamCommandRequest request,
        CancellationToken cancellationToken
    )
    {
        // Shared context for every tracker call; StorageId is filled in later, once a
        // configuration has been resolved.
        var logContext = new CrossDomainLogContext
        {
            TransmissionId = request.TransmissionId,
            StorageName = request.StorageName,
            RepositoryName = request.RepositoryName,
            Reference = request.Reference
        };
        var globalConfig = await highsideConfigService.GetGlobalHighsideConfig(cancellationToken);
        // This first lookup passes true, the argument named includeInvalid in other calls. A
        // configuration found here, even an invalid one, can then supply a StorageId for the
        // failure log below; the variable is overwritten by the next lookup.
        var highsideConfig = await highsideConfigService.GetHighsideConfigByLowsideStorageName(request.StorageName, true, cancellationToken);
        if (globalConfig is null)
        {
            logger.LogError("Highside is not configured. The file stream cannot be received.");
            // Tracker calls use CancellationToken.None, so a cancelled request still records its
            // failure.
            await transferTracker.LogFailure(
                logContext with { StorageId = highsideConfig?.StorageId },
                CrossDomainLogStep.ReceiveFileStream,
                "Highside configuration was not found",
                cancellationToken: CancellationToken.None
            );
            return new()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Highside is not configured. The file stream cannot be received."
            };
        }
        // Only a valid configuration may receive the stream, so the lookup is repeated with
        // invalid configurations excluded.
        highsideConfig = await highsideConfigService.GetHighsideConfigByLowsideStorageName(request.StorageName, false, cancellationToken);
        if (highsideConfig is null)
        {
            logger.LogError("No highside configuration found for lowside storage '{StorageName}'. File stream cannot be received.", request.StorageName);
            await transferTracker.LogFailure(
                logContext,
                CrossDomainLogStep.ReceiveFileStream,
                "Storage was not found",
                cancellationToken: CancellationToken.None
            );
            return new()
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseMessage = "No highside configuration was found. The file stream cannot be received."
            };
        }

        // From here on, every tracker entry carries the target StorageId; the with expression
        // produces a new context, which is assigned back to the variable.
        logContext = logContext with { StorageId = highsideConfig.StorageId };
        var targetStorage = await storageClient.GetStorageInfo(highsideConfig.StorageId, cancellationToken);

        // A configuration can point at a storage that the storage client no longer reports; this
        // case is returned as NotFound, like a missing configuration.
        if (targetStorage is null)
        {
            logger.LogError("Storage '{StorageId}' was not found for lowside storage name '{StorageName}'. File stream cannot be received.", highsideConfig.StorageId, request.StorageName);
            await transferTracker.LogFailure(
                logContext,
                CrossDomainLogStep.ReceiveFileStream,
                "Storage was not found",
                cancellationToken: CancellationToken.None
            );
            return new()
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseMessage = "The target storage was not found. The file stream cannot be received."
            };
        }

        // Credentials belong to the highside storage and are later carried inside the bundle
        // event.
        var credentials = await storageClient.GetStorageCredentials(highsideConfig.StorageId, cancellationToken);
        if (credentials is null)
        {
            logger.LogError("No credentials found for storage '{StorageName}'. File stream cannot be received.", highsideConfig.StorageName);
            await transferTracker.LogFailure(
                logContext,
                CrossDomainLogStep.ReceiveFileStream,
                "Credentials were not found",
                cancellationToken: CancellationToken.None
            );
            return new()
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseMessage = "No credentials were found for the target storage. The file stream cannot be received."
            };
        }

        // The step is marked ongoing only after all four checks have passed.
        await transferTracker.LogOngoing(logContext, CrossDomainLogStep.ReceiveFileStream, CancellationToken.None);

        // Describes the incoming file for the forwarding step; a null Organization becomes an
        // empty string here, while the bundle event below keeps it as given.
        var fileInfo = new mddso.common.grpc.FileInfo
        {
            FileName = request.FileName,
            FileSize = request.FileSizeBytes,
            ChunkCount = request.TotalChunks,
            ChunkSize = request.ChunkSizeBytes,
            RepositoryBundleAdditionalInfo = new()
            {
                ServiceId = request.StorageName,
                RepositoryName = request.RepositoryName,
                Reference = request.Reference,
                Organization = request.Organization ?? string.Empty
            }
        };

        var bundleEvent = new CrossDomainBundleReceivedEvent
        {
            TenantId = tenantProvider.TenantId,
            ProtocolType = targetStorage.StorageType.ProtocolType,
            ServiceAddress = $"http://{dnsResolver.ServiceAddress}:{CommonEnvironmentVariables.GrpcHttpPort}",
            TransmissionId = request.TransmissionId,
            LowsideStorageName = request.StorageName,
            Credentials = credentials,
            RepositoryName = request.RepositoryName,
            Reference = request.Reference,
            Organization = request.Organization
        };

        // The status is initialized with zero chunks done and the request's size and chunk totals
        // before the forward command is sent.
        await transferTracker.InitializeStatus(request.TransmissionId, new CrossDomainTransferStatus
        {
            Step = CrossDomainLogStep.ReceiveFileStream,
            ChunkSize = request.ChunkSizeBytes,
            Size = request.FileSizeBytes,
            ChunksTotal = request.TotalChunks,
            ChunksDone = 0
        }, CancellationToken.None);

        // The forward command receives the raw body along with the file metadata and bundle event;
        // the request's cancellation token is passed on to it.
        var forwardTask = mediator.Send(new ForwardFileStream.ForwardFileStreamCommand
        {
            TransmissionId = request.TransmissionId,
            StorageName = request.StorageName,
            StorageId = highsideConfig.StorageId,
            Body = request.Body,
            FileInfo = fileInfo,
            BundleEvent = bundleEvent
        }, cancellationToken);
        ForwardFileStream.ForwardFileStreamCommandResponse forwardResponse;
        try
        {
            forwardResponse = await forwardTask;
        }
        catch
        {
            // Any exception from forwarding is recorded as a failed transfer and then rethrown
            // unchanged, so the caller still sees it.
            await transferTracker.LogFailure(
                logContext,
                CrossDomainLogStep.ReceiveFileStream,
                "File transfer failed",
                cancellationToken: CancellationToken.None
            );
            throw;
        }

        // A non-Success forward result is recorded as a failure but returned rather than thrown.
        if (forwardResponse.Result == HandlerResponse.ResultType.Success)
        {
            await transferTracker.LogSuccess(logContext, CrossDomainLogStep.ReceiveFileStream, CancellationToken.None);
        }
        else
        {
            await transferTracker.LogFailure(
                logContext,
                CrossDomainLogStep.ReceiveFileStream,
                "File transfer failed",
                cancellationToken: CancellationToken.None
            );
        }

        // The response copies the forward command's result and message, so a NotFound or Error
        // from forwarding reaches the caller as is.
        return new()
        {
            Result = forwardResponse.Result,
            ResponseMessage = forwardResponse.ResponseMessage
        };
    }
}
