/*
 * Adds a Teams connection in three stages: it checks that name, webhook URL and product address
 * are non-empty, encrypts the webhook URL and asks another service over the event bus to test the
 * connection, then stores a new Teams entity only if that test reports valid. Validation failures,
 * a failed test and any exception after validation all come back as a response with a result type
 * rather than a thrown error. The encrypted URL is computed once and used both in the test event
 * and in the stored record, so the plain URL is not put in either.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Events.Teams;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus;

namespace Jalridex.Mddso.Api.Mediator.Teams.AddTeamsConnection;

public sealed class AddTeamsConnectionCommandHandler(
    IManagedAesFactory managedAesFactory,
    ITeamsRepository teamsRepository,
    IEventBusService eventBusService,
    IEventBusTenantProvider tenantProvider,
    ILogger<AddTeamsConnectionCommandHandler> logger)
    : IRequestHandler<AddTeamsConnectionCommandRequest, AddTeamsConnectionCommandResponse>
{
    /// <summary>
    /// Checks run in the order name, webhook URL, product address; the first null or empty one ends
    /// the call with an Error response before any encryption or bus call happens.
    /// </summary>
    public async Task<AddTeamsConnectionCommandResponse> Handle(AddTeamsConnectionCommandRequest request,
        CancellationToken cancellationToken)
    {
        // This sits outside the try block, so a token already cancelled throws to the caller,
        // while cancellation during the RPC or the save is caught below and becomes an Error
        // response.
        cancellationToken.ThrowIfCancellationRequested();

        logger.LogInformation("Starting to add Teams connection with name: {Name}", request.Name);

        if (string.IsNullOrEmpty(request.Name))
        {
            logger.LogWarning("Teams connection name is required");
            return new AddTeamsConnectionCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Teams connection name is required."
            };
        }

        if (string.IsNullOrEmpty(request.WebhookUrl))
        {
            logger.LogWarning("Teams webhook URL is required for connection: {Name}", request.Name);
            return new AddTeamsConnectionCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Teams webhook URL is required."
            };
        }

        if (string.IsNullOrEmpty(request.ProductAddress))
        {
            logger.LogWarning("Teams product address is required for connection: {Name}", request.Name);
            return new AddTeamsConnectionCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Teams product address is required."
            };
        }

        // Any exception from encryption, the bus round trip or the repository is logged and turned
        // into a generic Error response.
        try
        {
            logger.LogDebug("Encrypting webhook URL for Teams connection: {Name}", request.Name);
            var managedAes = managedAesFactory.CreateManagedAes();
            var encryptedWebhookUrl = managedAes.EncryptUtf8ToBase64(request.WebhookUrl);

            logger.LogInformation("Testing Teams connection: {Name}", request.Name);
            var testTeamsConnectionRpcResponse = await eventBusService.PublishRpc<TestTeamsConnectionEvent,
                TestTeamsConnectionRpcResponse>(new TestTeamsConnectionEvent
            {
                TenantId = tenantProvider.TenantId,
                TeamsId = string.Empty,
                Name = request.Name,
                ApiKey = request.ApiKey ?? "",
                WebhookUrl = encryptedWebhookUrl,
                ProductAddress = request.ProductAddress,
                TestType = TeamsConnectionTestTypes.TeamsConnectionTestSingle
            }, cancellationToken);

            // An invalid test ends the add with the invalid-credentials response key, and nothing
            // is written to the repository.
            if (!testTeamsConnectionRpcResponse.IsValid)
            {
                logger.LogWarning("Teams connection validation failed for: {Name}", request.Name);
                return new AddTeamsConnectionCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_INVALID_CONNECTION_CREDENTIALS",
                    ResponseMessage = "Unable to perform update because your credentials are expired or invalid."
                };
            }

            // Version 7 GUIDs start with a timestamp, so ids created later sort after earlier
            // ones.
            var teamsConnectionId = Guid.CreateVersion7().ToString();
            logger.LogDebug("Creating Teams connection with ID: {TeamsConnectionId}", teamsConnectionId);

            var newTeamsConnection = new global::Mddso.Common.Data.Entities.Teams
            {
                Id = teamsConnectionId,
                Name = request.Name,
                ApiKey = request.ApiKey ?? "",
                WebhookUrl = encryptedWebhookUrl,
                CreatedAt = DateTime.UtcNow,
                LastUpdated = DateTime.UtcNow,
                ProductAddress = request.ProductAddress,
                TenantId = null
            };

            // The save is awaited before the success response, so a repository failure reaches the
            // catch and the caller sees Error rather than Success.
            await teamsRepository.Create(newTeamsConnection, cancellationToken);

            logger.LogInformation("Successfully created Teams connection: {Name} with ID: {TeamsConnectionId}",
                request.Name, teamsConnectionId);

            return new AddTeamsConnectionCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_SUCCESS",
                ResponseMessage = "Successful request"
            };
        }
        catch (Exception e)
        {
            logger.LogError(e, "Failed to add Teams connection: {Name}", request.Name);
            return new AddTeamsConnectionCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "An error occurred while adding the Teams connection."
            };
        }
    }
}
