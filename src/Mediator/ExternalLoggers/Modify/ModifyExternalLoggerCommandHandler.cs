/*
 * Turns a modify-external-logger request into an RPC event that carries the tenant id, the
 * operation and a logger config, then publishes it on the event bus and waits for the reply. A
 * reply other than Success is logged and mapped straight into the response, with no audit entry.
 * On success the operation is written to the audit log before the response is built. The returned
 * config takes its id, enabled flag and type from the RPC reply, but echoes the connection
 * settings from the request.
 */
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.ExternalLoggers;
using Jalridex.Mddso.Api.Helpers;
using Mddso.Common.Logging;
using Microsoft.Extensions.Logging;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.ExternalLoggers.Modify;

internal class ModifyExternalLoggerCommandHandler(
    IEventBusService eventBusService,
    IEventBusTenantProvider tenantProvider,
    IAuditLogger auditLogger,
    ILogger<ModifyExternalLoggerCommandHandler> logger
)
    : IRequestHandler<ModifyExternalLoggerCommandRequest, ModifyExternalLoggerCommandResponse>
{
    public async Task<ModifyExternalLoggerCommandResponse> Handle(ModifyExternalLoggerCommandRequest request,
        CancellationToken cancellationToken)
    {
        // Stops before any logging or publishing if the caller has already cancelled.
        cancellationToken.ThrowIfCancellationRequested();

        logger.LogInformation(
            "Handling {RequestName} with OperationType: {OperationType}, LoggerType: {LoggerType}, Id: {Id}",
            nameof(ModifyExternalLoggerCommandRequest), request.OperationType,
            request.LoggerType, request.Id ?? "N/A");

        var rpcEvent = new ModifyExternalLoggerRpcEvent
        {
            TenantId = tenantProvider.TenantId,
            OperationType = request.OperationType
        };

        // A null IsEnabled is sent as true, and a null LoggerType is sent as the enum's default
        // value.
        var externalLoggerConfig = new ExternalLoggerConfigRpcMessage()
        {
            ConnectionSettings = ExternalLoggerHelper.ConvertToRpcMessage(request.LoggerType, request.ConnectionSettings!),
            IsEnabled = request.IsEnabled ?? true,
            LoggerType = request.LoggerType.GetValueOrDefault(),
            Id = request.Id
        };

        rpcEvent.Config = externalLoggerConfig;

        // Publish the RPC event and wait for the response
        var response = await eventBusService.PublishRpc<ModifyExternalLoggerRpcEvent, ModifyExternalLoggerRpcResponse>(
            rpcEvent, cancellationToken
        );

        // On this path the response carries only the mapped result and message;
        // ExternalLoggerConfig stays unset and AuditLogModification is not called.
        if (response.Result != ModifyExternalLoggerRpcResponse.ResultType.Success)
        {
            logger.LogError("ModifyExternalLoggerRpcEvent failed with Result: {Result}, Message: {Message}",
                response.Result, response.ResponseMessage);
            
            return new ModifyExternalLoggerCommandResponse
            {
                Result = ExternalLoggerHelper.ConvertToResultType(response.Result),
                ResponseMessage = response.ResponseMessage
            };
        }

        logger.LogInformation(
            "External Logger {Operation} successful. Type: {LoggerType}, Id: {Id}",
            request.OperationType, request.LoggerType, request.Id ?? "N/A");

        // Runs only after the RPC reported success, so an operation type outside Add, Update and
        // Delete throws NotSupportedException here, after the remote call has already succeeded.
        await AuditLogModification(request, cancellationToken);
        
        return new ModifyExternalLoggerCommandResponse
        {
            ExternalLoggerConfig = new()
            {
                Id = response.Config.Id,
                IsEnabled = response.Config.IsEnabled,
                LoggerType = response.Config.LoggerType,
                ConnectionSettings = request.ConnectionSettings
            },
            Result = ExternalLoggerHelper.ConvertToResultType(response.Result),
            ResponseMessage = response.ResponseMessage
        };
    }

    /// <summary>
    /// Maps the operation to an audit log type and text and records it under the requesting user's
    /// name. Add text names the logger type, while Update and Delete text names the logger Id. For
    /// example, Delete with Id "7" logs "External Logger deleted. External Logger Id: 7".
    /// </summary>
    private async Task AuditLogModification(ModifyExternalLoggerCommandRequest request, CancellationToken cancellationToken)
    {
        var (logType, logText) = request.OperationType switch
        {
            ExternalLoggerOperationType.Add
                => (logType: LogType.ExternalLoggerAdded,
                    $"External Logger added. Type: {request.LoggerType}"),
            ExternalLoggerOperationType.Update
                => (logType: LogType.ExternalLoggerModified,
                    "External Logger updated. External Logger Id: " + request.Id),
            ExternalLoggerOperationType.Delete
                => (logType: LogType.ExternalLoggerRemoved,
                    "External Logger deleted. External Logger Id: " + request.Id),
            var _ => throw new NotSupportedException($"{nameof(ExternalLoggerOperationType)}.{request.OperationType} not supported")
        };

        // The audit level is Information for every supported operation.
        await auditLogger.Log(LogLevel.Information, logType, request.UserInfo.UserName, logText, cancellationToken);
    }
}
