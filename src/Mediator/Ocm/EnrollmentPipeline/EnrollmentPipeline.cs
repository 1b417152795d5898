using EnrollCommands = Jalridex.Mddso.Api.Mediator.Ocm.Enroll;
using MediatR;
using jalridex.mdss.database.common;
using Jalridex.Mddso.Api.Exceptions;
using Jalridex.Mddso.Api.Factories.Interfaces.Licensing;
using Jalridex.Mddso.Api.Mediator.Ocm.GetOcm;
using Jalridex.Mddso.Api.Mediator.Ocm.GetOcmApikey;
using GetOcmApiKeyCommands = Jalridex.Mddso.Api.Mediator.Ocm.GetOcmApikey;
using Serilog;

namespace Jalridex.Mddso.Api.Mediator.Ocm.EnrollmentPipeline;

/// <summary>
/// Command handler that will enroll the current deployment through the OCM pipeline
/// </summary>
public class EnrollmentPipelineCommandHandler : IEnrollmentPipeline, IRequestHandler<EnrollmentPipelineCommandRequest, EnrollmentPipelineCommandResponse>
{
    private readonly IMediator mediator;
    private readonly ILicensingCommandFactory licensingCommandFactory;
    private readonly IOcmInformationRepository ocmProvider;

    public EnrollmentPipelineCommandHandler(IMediator mediator, ILicensingCommandFactory licensingCommandFactory, IOcmInformationRepository ocmProvider)
    {
        this.mediator = mediator;
        this.licensingCommandFactory = licensingCommandFactory;
        this.ocmProvider = ocmProvider;
    }

    /// <summary>
    /// Entry point to handling the EnrollmentPipelineCommand
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>
    /// Handler's response.
    /// </returns>
    /// <exception cref="OperationCanceledException">When the operation is canceled using HttpContext.RequestAborted</exception>
    public async Task<EnrollmentPipelineCommandResponse> Handle(EnrollmentPipelineCommandRequest request, CancellationToken cancellationToken)
    {
        // Stops before the license lookup so a request that was aborted does no work at all. Later
        // steps pass the token on to each call instead of checking it again.
        cancellationToken.ThrowIfCancellationRequested();

        //Get the license information on this mddsc machine. This will give us all the information needed
        //For the rest of the pipeline steps
        var getLicenseResponse = await licensingCommandFactory.GetLicenseCommand().Execute(new UserInfo { UserId = request.UserInfo.UserId, UserName = request.UserInfo.UserName }, cancellationToken);

        //Check for error when attempting to retrieve license
        if ((HandlerResponse.ResultType)getLicenseResponse.Result != HandlerResponse.ResultType.Success || getLicenseResponse.License == null)
        {
            //if unable to read ocm license, return error
            return new EnrollmentPipelineCommandResponse
            {
                Result = (HandlerResponse.ResultType)getLicenseResponse.Result,
                ResponseKey = "REST_API_MSG_UNABLE_TO_RETRIEVE_LICENSE",
                ResponseMessage = getLicenseResponse.ResponseMessage
            };
        }
        // The deployment id is taken from the license, so it is the same value in the key request,
        // the enroll call and the saved entry. It is asserted non-null because only the License
        // object was checked above.
        var getOcmApiKeyResponse = await this.mediator.Send(new GetOcmApiKeyCommands.GetOcmApikeyQueryRequest
        {
            DeploymentId = getLicenseResponse.License.DeploymentId!,
            RegCode = request.RegCode,
            ServerApi = request.ServerApi
        }, cancellationToken).ConfigureAwait(false);

        //Check for error requesting api key
        if (getOcmApiKeyResponse.Result != HandlerResponse.ResultType.Success || getOcmApiKeyResponse.ApiKey == null)
        {
            // Passes the key step's own result and message straight through, so the caller sees
            // why the key could not be issued rather than a generic error.
            return new EnrollmentPipelineCommandResponse
            {
                Result = getOcmApiKeyResponse.Result,
                ResponseKey = getOcmApiKeyResponse.ResponseKey,
                ResponseMessage = getOcmApiKeyResponse.ResponseMessage
            };
        }

        var enrollResponse = await this.mediator.Send(new EnrollCommands.EnrollCommandRequest
        {
            ApiKey = getOcmApiKeyResponse.ApiKey,
            DeploymentId = getLicenseResponse.License.DeploymentId!,
            ServerApi = request.ServerApi,
            MdsscVersion = request.MdsscVersion
        }, cancellationToken).ConfigureAwait(false);

        // Nothing has been written to the database at this point. If enrollment fails, the stored
        // OCM entry keeps its previous state.
        if (enrollResponse.Result != HandlerResponse.ResultType.Success)
        {
            return new EnrollmentPipelineCommandResponse
            {
                Result = enrollResponse.Result,
                ResponseKey = enrollResponse.ResponseKey,
                ResponseMessage = enrollResponse.ResponseMessage
            };
        }

        //get information about the ocm server that has already been saved in the db
        var ocmInformation = await this.ocmProvider.GetFirst(cancellationToken).ConfigureAwait(false);

        //This should never be null
        if (ocmInformation == null)
        {
            // The pipeline only updates an existing OCM row and never creates one. With no row it
            // reports NotFound, even though the remote enrollment has already succeeded.
            return new EnrollmentPipelineCommandResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "REST_API_MSG_AN_ERROR_OCCURRED"
            };
        }

        //create an object that contains information to update the current db entry for ocm information
        var info = new OcmInformation
        {
            Id = ocmInformation.Id,
            ConnectionStatus = ConnectionStatus.Successful,
            EnrollStatus = EnrollStatus.Success,
            LastServerConnection = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            LastConfigurationSync = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            RegistrationCode = request.RegCode,
            ServerApi = request.ServerApi,
            ApiKey = getOcmApiKeyResponse.ApiKey,
            CmVersion = getOcmApiKeyResponse.CmVersion,
            DeploymentId = getLicenseResponse.License.DeploymentId!
        };

        // The update replaces the entry with a new object that reuses only the existing Id. Any
        // field not set here takes its default value rather than keeping the stored one.
        var ocmInformationUpdated = await this.ocmProvider.Update(info, cancellationToken).ConfigureAwait(false);
        // Both timestamps are Unix seconds in UTC, taken from two separate reads of the clock, so
        // they can differ by a second.
        if (ocmInformationUpdated)
        {
            return new EnrollmentPipelineCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_SUCCESS",
                ResponseMessage = "Successful request"
            };
        }
        else
        {
            // The remote side is already enrolled when this fails, so only the local record is out
            // of date.
            Log.Error("An error has occurred updating ocm db entry");
            return new EnrollmentPipelineCommandResponse
            {
                Result = HandlerResponse.ResultType.InternalError,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
    }
}

/// <summary>
/// Request that will begin the OCM enrollment process
/// </summary>
public class EnrollmentPipelineCommandRequest : IRequest<EnrollmentPipelineCommandResponse>
{
    /// <summary>
    /// Registration code used for OCM API requests
    /// </summary>
    public required string RegCode { get; init; }

    /// <summary>
    /// Base OCM enrollment API URL
    /// </summary>
    public required string ServerApi { get; init; }

    /// <summary>
    /// CM version of the device making a request to OCM
    /// </summary>
    public required string MdsscVersion { get; init; }

    /// <summary>
    /// Userinfo object containing information about the current user
    /// </summary>
    public required UserInfo UserInfo { get; init; }
}

/// <summary>
/// Response object returned from an EnrollmentPipelineCommandRequest
/// </summary>
public sealed class EnrollmentPipelineCommandResponse : HandlerResponse
{

}
