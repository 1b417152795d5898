using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Entities;
using Mddso.Common.Services.Classes;
using Mddso.Common.Services.Interfaces;
using Jalridex.Mddso.Api.Constants;
using Jalridex.Mddso.Api.Helpers;
using Jalridex.Mddso.Api.Helpers.Services;
using static Jalridex.Mddso.Api.Mediator.HandlerResponse;

namespace Jalridex.Mddso.Api.Mediator.Lowside.StartCrossDomainTransfer;

/// <summary>
/// The response returned after attempting to start a file transfer.
/// </summary>
public class StartCrossDomainTransferCommandResponse : HandlerResponse;

/// <summary>
/// Handles the <see cref="StartCrossDomainTransferCommandRequest"/> request.
/// </summary>
public class StartCrossDomainTransferCommandHandler : IRequestHandler<StartCrossDomainTransferCommandRequest, StartCrossDomainTransferCommandResponse>
{
    private readonly ILowsideFileDownloadService _lowsideFileDownloadService;
    private readonly IMdsscFileTransferService _mdsscFileTransferService;
    private readonly ILowsideConfigService _lowsideConfigService;
    private readonly ICrossDomainTransferTracker _transferTracker;
    private readonly IStorageClient _storageClient;
    private readonly ILogger<StartCrossDomainTransferCommandHandler> _logger;

    /// <summary>
    /// Instantiates a new instance of the <see cref="StartCrossDomainTransferCommandHandler"/> class.
    /// </summary>
    /// <param name="lowsideFileDownloadService">The lowside file download service.</param>
    /// <param name="mdsscFileTransferService">The file transfer service using the v2 API.</param>
    /// <param name="lowsideConfigService">The lowside configuration service.</param>
    /// <param name="transferTracker">The cross-domain transfer tracker used to update transfer status.</param>
    /// <param name="storageClient">The storage client used to look up storage details by StorageId.</param>
    /// <param name="logger">The logger.</param>
    public StartCrossDomainTransferCommandHandler(ILowsideFileDownloadService lowsideFileDownloadService, IMdsscFileTransferService mdsscFileTransferService,
        ILowsideConfigService lowsideConfigService, ICrossDomainTransferTracker transferTracker, IStorageClient storageClient, ILogger<StartCrossDomainTransferCommandHandler> logger)
    {
        _lowsideFileDownloadService = lowsideFileDownloadService;
        _mdsscFileTransferService = mdsscFileTransferService;
        _lowsideConfigService = lowsideConfigService;
        _transferTracker = transferTracker;
        _storageClient = storageClient;
        _logger = logger;
    }

    /// <summary>
    /// Handles the transfer initiation request:
    /// resolves the storage name from storage ID, validates the lowside config, logs the transfer event,
    /// initiates the file download from MDSS, then streams the file to the highside and logs the result.
    /// </summary>
    /// <param name="request">The transfer initiation request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A value indicating success or error.</returns>
    public async Task<StartCrossDomainTransferCommandResponse> Handle(StartCrossDomainTransferCommandRequest request, CancellationToken cancellationToken)
    {
        // Resolve storage name locally from StorageId — never trust the client-supplied name
        var storage = await _storageClient.GetStorageInfo(request.StorageId, cancellationToken);
        // A missing storage ends the request before any transfer log entry exists, since the log
        // context needs the storage to be resolved first.
        if (storage == null)
        {
            return new StartCrossDomainTransferCommandResponse
            {
                Result = ResultType.NotFound,
                ResponseMessage = CrossDomainMessages.Templates.StorageWithIdNotFound(request.StorageId)
            };
        }

        // validate storage name
        var lowsideConfig = await _lowsideConfigService.GetLowsideConfigByStorageId(request.StorageId, true, cancellationToken);
        // The second argument is passed as true here, while the delete handler passes false when
        // it looks up a configuration by ID.
        if (lowsideConfig == null)
        {
            _logger.LogError("No lowside configuration found for Storage {StorageName}.", storage.Name);
            return new StartCrossDomainTransferCommandResponse
            {
                Result = ResultType.NotFound,
                ResponseMessage = CrossDomainMessages.Templates.NoLowsideConfigForStorage(storage.Name)
            };
        }
        // The storage name comes from the lowside configuration, not from the request, so every
        // log entry carries the locally stored name.
        var context = new CrossDomainLogContext
        {
            TransmissionId = request.TransmissionId,
            StorageId = request.StorageId,
            StorageName = lowsideConfig.StorageName,
            RepositoryName = request.RepositoryName,
            Reference = request.Reference,
        };

        // The global configuration supplies the highside address and token used below; a missing
        // record is handled the same as a disabled one.
        var globalConfig = await _lowsideConfigService.GetGlobalLowsideConfig(cancellationToken);
        if (globalConfig == null || !globalConfig.Enabled)
        {
            _logger.LogError("Global lowside configuration is not enabled. Cannot transfer file for Storage {StorageName}.", lowsideConfig.StorageName);
            // This failure is recorded against the highside upload step, even though no download
            // has started yet.
            await _transferTracker.LogFailure(context, CrossDomainLogStep.HighsideUpload, "Global configuration is disabled");
            return new StartCrossDomainTransferCommandResponse
            {
                Result = ResultType.Error,
                ResponseMessage = "The global lowside configuration is not enabled."
            };
        }

        // Any exception from the download, the status set-up, the logging or the upload ends up in
        // the single catch below, so the caller gets one generic error message.
        try
        {
            // Stream the file download directly - this stream serves as both input and output
            var fileDownloadStream = await _lowsideFileDownloadService.StartDownloadAsync(request.StorageId, request.RepositoryId, request.Reference, request.Organization,
                request.TransmissionId, cancellationToken);
            // A null stream means the download never started; it is logged as a failure at the
            // received-file step, not the upload step.
            if (fileDownloadStream == null)
            {
                await _transferTracker.LogFailure(context, CrossDomainLogStep.ReceivedFile, "File download failed");
                return new StartCrossDomainTransferCommandResponse
                {
                    Result = ResultType.Error,
                    ResponseMessage = "The file download could not be initiated."
                };
            }

            // Initialise progress tracking now that the file size is known
            await _transferTracker.InitializeStatus(request.TransmissionId, new CrossDomainTransferStatus
            {
                Step = CrossDomainLogStep.HighsideUpload,
                Size = fileDownloadStream.FileInfo.FileSize,
                ChunkSize = fileDownloadStream.FileInfo.ChunkSize,
                ChunksTotal = fileDownloadStream.FileInfo.ChunkCount,
                ChunksDone = 0
            }, cancellationToken);

            // Log highside upload (ongoing) before transferring the file to highside
            await _transferTracker.LogOngoing(context, CrossDomainLogStep.HighsideUpload, cancellationToken);

            // The same stream is read straight through to the highside, so the upload step can
            // only succeed once the download itself has finished.
            await _mdsscFileTransferService.TransferAsync(globalConfig.HighsideAddress, globalConfig.AuthorizationToken,
                request.TransmissionId, fileDownloadStream, cancellationToken);

            // Success is recorded only after the upload call returns without throwing.
            await _transferTracker.LogSuccess(context, CrossDomainLogStep.HighsideUpload);
            return new StartCrossDomainTransferCommandResponse
            {
                Result = ResultType.Success,
                ResponseMessage = "File transfer has been initiated successfully."
            };
        }
        catch (Exception exception)
        {
            // Only the identifiers are logged here, not the file content or the token.
            _logger.LogError(exception,
                "Failed while streaming file transfer to highside. StorageId: {StorageId}, RepositoryId: {RepositoryId}, Reference: {Reference}.",
                request.StorageId, request.RepositoryId, request.Reference);
            // Every exception is recorded at the highside upload step, including one thrown while
            // the download was still being set up.
            await _transferTracker.LogFailure(context, CrossDomainLogStep.HighsideUpload, "File transfer failed", exception);
            return new StartCrossDomainTransferCommandResponse
            {
                Result = ResultType.Error,
                ResponseMessage = "The file transfer could not be completed."
            };
        }
    }
}
