/*
 * Fetches the deployment Id currently reported by the license client and wraps it in a
 * GetCurrentDeploymentIdResultDto with a Success result. Any exception raised during the retrieval
 * is caught, logged and turned into an Error result whose message embeds the exception text. That
 * includes a cancellation surfacing from the client call, so the retrieval itself never throws to
 * the caller.
 */
using Microsoft.Extensions.Logging;
using jalridex.mdcs.license.client;
using Jalridex.Mddso.Api.Licensing.Interfaces;
using Jalridex.Mddso.Api.Models.Licensing;

namespace Jalridex.Mddso.Api.Licensing.Classes;

/// <summary>
/// Command for getting the current deployment Id.
/// </summary>
/// <param name="logger">Logger instance.</param>
/// <param name="licenseClient">License client instance.</param>
public class GetCurrentDeploymentIdCommand(ILogger<GetCurrentDeploymentIdCommand> logger,
    ILicenseClient licenseClient) : IGetCurrentDeploymentIdCommand
{
    /// <inheritdoc/>
    public async Task<GetCurrentDeploymentIdResultDto> Execute(UserInfo userInfo, CancellationToken cancellationToken = default)
    {
        // This check runs outside the try, so a token already cancelled on entry throws to the
        // caller instead of becoming an Error result.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var response = await licenseClient.GetCurrentDeploymentId(cancellationToken);

            logger.LogInformation("Current deployment Id successfully retrieved");

            // The deployment Id from the response is passed through as given, with no empty or
            // null check here.
            return new GetCurrentDeploymentIdResultDto
            {
                Result = GetCurrentDeploymentIdResultDto.ResultType.Success,
                CurrentDeploymentId = response.DeploymentId
            };
        }
        catch (Grpc.Core.RpcException rpcException)
        {
            // RpcException is caught before the general handler because it also derives from
            // Exception; both handlers produce the same Error result shape.
            logger.LogError(rpcException, "Error retrieving current deployment Id");
            return new GetCurrentDeploymentIdResultDto
            {
                Result = GetCurrentDeploymentIdResultDto.ResultType.Error,
                ResponseMessage = "Error retrieving current deployment Id (Error: " + rpcException.Message + ")"
            };
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "Error retrieving current deployment Id");
            return new GetCurrentDeploymentIdResultDto
            {
                Result = GetCurrentDeploymentIdResultDto.ResultType.Error,
                ResponseMessage = "Error retrieving current deployment Id (Error: " + exception.Message + ")"
            };
        }
    }
}
