/*
 * Applies a partial update to a stored Teams connection through MediatR. Handle loads the record
 * and merges the request's supplied fields over it, encrypting a new webhook URL. It then asks
 * another service, over an event bus RPC, to test the merged connection. Only after a valid test
 * does it reject name or configuration clashes through CheckForDuplicateTeamsConnection, write
 * through the repository and record an audit entry. Expected failures return a response carrying a
 * result type, while exceptions from the RPC, the duplicate check or the repository are logged and
 * rethrown.
 */
using Microsoft.Extensions.Logging;
using MediatR;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Events.Teams;
using Mddso.Common.Logging;
using Jalridex.Mddso.Api.EventBus;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.database.common;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Mediator.Teams.UpdateTeamsConnection;

/// <summary>
/// Handles the update of a Teams connection by testing the connection,
/// checking for duplicates, updating the repository, and logging the operation.
/// </summary>
public class UpdateTeamsConnectionCommandHandler : IRequestHandler<UpdateTeamsConnectionCommandRequest, UpdateTeamsConnectionCommandResponse>
{
    /// <summary>
    /// Audit log type passed to the audit logger, used only when the repository update succeeds.
    /// </summary>
    private const LogType TeamsUpdateAuditEvent = (LogType)950;

    /// <summary>
    /// The repository serves the lookup, the duplicate queries and the write. The AES factory
    /// encrypts webhook URLs, and the event bus and tenant provider drive the RPC connection test.
    /// </summary>
    private readonly ITeamsRepository _teamsRepository;
    private readonly IManagedAesFactory _managedAesFactory;
    private readonly IEventBusService _eventBusService;
    private readonly IEventBusTenantProvider _tenantProvider;
    private readonly IAuditLogger _auditLogger;
    private readonly ILogger<UpdateTeamsConnectionCommandHandler> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateTeamsConnectionCommandHandler"/> class.
    /// </summary>
    public UpdateTeamsConnectionCommandHandler(ITeamsRepository teamsRepository, IManagedAesFactory managedAesFactory, IEventBusService eventBusService, IEventBusTenantProvider tenantProvider, IAuditLogger auditLogger, ILogger<UpdateTeamsConnectionCommandHandler> logger)
    {
        _teamsRepository = teamsRepository;
        _managedAesFactory = managedAesFactory;
        _eventBusService = eventBusService;
        _tenantProvider = tenantProvider;
        _auditLogger = auditLogger;
        _logger = logger;
    }

    /// <summary>
    /// Handles the update of a Teams connection.
    /// </summary>
    /// <param name="request">The command request containing the Teams details to update.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The response containing the operation result.</returns>
    public async Task<UpdateTeamsConnectionCommandResponse> Handle(UpdateTeamsConnectionCommandRequest request, CancellationToken cancellationToken)
    {
        // Cancellation is checked explicitly only here and at the start of the duplicate check;
        // later awaits just receive the token.
        cancellationToken.ThrowIfCancellationRequested();

        _logger.LogInformation("Starting update Teams connection operation for TeamsId: {TeamsId}", request.TeamsId);

        // Check for existing Teams by ID
        var existingTeams = await _teamsRepository.GetById(request.TeamsId, cancellationToken);
        // A missing record returns NotFound before any encryption, RPC or write happens, and this
        // response sets no ResponseKey.
        if (existingTeams == null)
        {
            _logger.LogWarning("Teams connection not found for TeamsId: {TeamsId}", request.TeamsId);
            return new UpdateTeamsConnectionCommandResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseMessage = $"Teams connection with Id: {request.TeamsId} was not found."
            };
        }

        _logger.LogDebug("Retrieved existing Teams connection: {TeamsId}, Name: {Name}", existingTeams.Id, existingTeams.Name);

        // Encrypt WebhookUrl if provided
        var managedAes = _managedAesFactory.CreateManagedAes();
        // A null or empty WebhookUrl keeps the stored value as it is, without encrypting it again.
        // Any other value is encrypted to Base64, so the merged object holds only the encrypted
        // form.
        var encryptedWebhookUrl = string.IsNullOrEmpty(request.WebhookUrl)
            ? existingTeams.WebhookUrl
            : managedAes.EncryptUtf8ToBase64(request.WebhookUrl);

        // Create updated Teams object
        var teams = new global::Mddso.Common.Data.Entities.Teams()
        {
            // Name, ApiKey and ProductAddress fall back to stored values only on null, so an empty
            // string in the request overwrites them, unlike WebhookUrl. CreatedAt is carried over
            // from the existing record.
            Id = request.TeamsId,
            Name = request.Name ?? existingTeams.Name,
            ApiKey = request.ApiKey ?? existingTeams.ApiKey,
            WebhookUrl = encryptedWebhookUrl,
            ProductAddress = request.ProductAddress ?? existingTeams.ProductAddress,
            CreatedAt = existingTeams.CreatedAt
        };

        // Test Teams connection via RPC
        _logger.LogInformation("Testing Teams connection via RPC for TeamsId: {TeamsId}, Name: {Name}", teams.Id, teams.Name);
        try
        {
            // The test event carries the merged values plus the old name and the Update test type.
            // ApiKey comes from the request only, so when the caller supplies none the event gets
            // an empty string rather than the stored key.
            var rpcResponse = await _eventBusService.PublishRpc<TestTeamsConnectionEvent, TestTeamsConnectionRpcResponse>(new TestTeamsConnectionEvent()
            {
                TenantId = _tenantProvider.TenantId,
                TeamsId = teams.Id,
                Name = teams.Name,
                OldName = existingTeams.Name,
                ApiKey = request.ApiKey ?? "",
                WebhookUrl = teams.WebhookUrl,
                ProductAddress = teams.ProductAddress,
                TestType = TeamsConnectionTestTypes.Update
            }, cancellationToken);
            // An invalid test result returns before the duplicate check and the write, so nothing
            // is persisted when the credentials fail.
            if (!rpcResponse.IsValid)
            {
                _logger.LogError("Teams connection validation failed for TeamsId: {TeamsId}, Name: {Name}", teams.Id, teams.Name);
                return new UpdateTeamsConnectionCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_INVALID_CONNECTION_CREDENTIALS",
                    ResponseMessage = "Unable to perform update because your credentials are expired or invalid."
                };
            }
            _logger.LogInformation("Teams connection validation successful for TeamsId: {TeamsId}", teams.Id);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "RPC call failed while testing Teams connection for TeamsId: {TeamsId}", teams.Id);
            // The bare throw keeps the original exception and stack trace; RPC failures are not
            // turned into a response here.
            throw;
        }

        _logger.LogDebug("Checking for duplicate Teams connection for TeamsId: {TeamsId}", teams.Id);
        // Runs only after a successful connection test; a non-null string is the reason returned
        // to the caller as the message.
        var duplicateReason = await CheckForDuplicateTeamsConnection(teams, cancellationToken);
        if (duplicateReason != null)
        {
            _logger.LogWarning("Duplicate Teams connection detected for TeamsId: {TeamsId}, Reason: {Reason}", teams.Id, duplicateReason);
            return new UpdateTeamsConnectionCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = duplicateReason
            };
        }

        // Update Teams in repository
        try
        {
            // If Update returns false, the handler gives InternalError and writes no audit entry.
            // Only a true result leads to the audit log and the Success response.
            var result = await _teamsRepository.Update(teams, cancellationToken);
            if (result)
            {
                // The audit message uses the name from before the update, so a rename is recorded
                // under the old name.
                await _auditLogger.Log(LogLevel.Information, TeamsUpdateAuditEvent, request.AuditUser, $"Updated Teams connection with Name: {existingTeams.Name} (Id: {teams.Id})", cancellationToken);
                _logger.LogInformation("Successfully updated Teams connection for TeamsId: {TeamsId}, Name: {Name}", teams.Id, teams.Name);
            }
            else
            {
                _logger.LogError("Failed to update Teams connection in repository for TeamsId: {TeamsId}", teams.Id);
                return new UpdateTeamsConnectionCommandResponse
                {
                    Result = HandlerResponse.ResultType.InternalError,
                    ResponseMessage = "Failed to update Teams connection."
                };
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to update Teams connection in repository for TeamsId: {TeamsId}", teams.Id);
            throw;
        }

        return new UpdateTeamsConnectionCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request"
        };
    }

    /// <summary>
    /// Returns null when no conflict is found, otherwise a message for the caller. The name check
    /// runs first, so a record that clashes on both name and configuration reports the name.
    /// </summary>
    private async Task<string?> CheckForDuplicateTeamsConnection(global::Mddso.Common.Data.Entities.Teams teams, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // Check duplicate name
            var allConnections = await _teamsRepository.GetByPredicate(c => c.Name == teams.Name, null, cancellationToken);
            // Only the first record with the same name is examined, and it counts as a duplicate
            // only when its Id differs. Keeping a record's current name therefore passes, since
            // the match is the record itself.
            var existingConnection = allConnections?.Items.FirstOrDefault();
            if (existingConnection != null && existingConnection.Id != teams.Id)
            {
                _logger.LogDebug("Duplicate Teams name detected: {Name} for TeamsId: {TeamsId}, Existing TeamsId: {ExistingTeamsId}", teams.Name, teams.Id, existingConnection.Id);
                return "Teams connection with this name already exists.";
            }

            // Check duplicate configuration
            var allConnectionsForConfig = await _teamsRepository.GetAll(null, cancellationToken);
            // Loads every stored connection and compares each one with the entity's Equals,
            // skipping the record being updated by Id. Which fields count as the same
            // configuration is decided by Equals on the entity type.
            var duplicateConnection = allConnectionsForConfig.Items
                .FirstOrDefault(connection => connection.Id != teams.Id &&
                                        connection.Equals(teams));
            if (duplicateConnection != null)
            {
                _logger.LogDebug("Duplicate Teams configuration detected for TeamsId: {TeamsId}, Existing TeamsId: {ExistingTeamsId}", teams.Id, duplicateConnection.Id);
                return "Teams connection with this configuration already exists.";
            }

            return null;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to check for duplicate Teams connection for TeamsId: {TeamsId}", teams.Id);
            throw;
        }
    }
}
