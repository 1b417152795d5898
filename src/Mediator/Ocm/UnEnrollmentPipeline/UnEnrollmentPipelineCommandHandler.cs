/*
 * Unenrolls from the OCM console in steps that must run in order. It reads the stored OCM record,
 * requests an API key with that record's registration code, and then sends the detach request with
 * that key. Both remote calls go through MediatR to the handlers for those request types,
 * GetOcmApikeyQueryHandler and UnEnrollCommandHandler. A failed key or detach step ends the chain
 * and returns that step's Result and keys as they are. A failed local reset, or any exception
 * including cancellation, is logged and reported as InternalError.
 */
using MediatR;
using Serilog;
using jalridex.mdss.database.common;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Mediator.Ocm.GetOcmApikey;
using Jalridex.Mddso.Api.Mediator.Ocm.UnEnroll;

namespace Jalridex.Mddso.Api.Mediator.Ocm.UnEnrollmentPipeline
{
    /// <summary>
    /// Asks the console for an access key and sends a detach request with it, then resets the
    /// stored enrolment record.
    /// </summary>
    public class UnEnrollmentPipelineCommandHandler : IUnEnrollmentPipeline, IRequestHandler<UnEnrollmentPipelineCommandRequest, UnEnrollmentPipelineCommandResponse>
    {
        /// <summary>
        /// Dispatches the key request and the detach request.
        /// </summary>
        private IMediator mediator;
        /// <summary>
        /// Source of the stored OCM record and target of the reset.
        /// </summary>
        private IOcmInformationRepository ocmProvider;

        public UnEnrollmentPipelineCommandHandler(IMediator mediator, IOcmInformationRepository ocmProvider)
        {
            this.mediator = mediator;
            this.ocmProvider = ocmProvider;
        }

        public async Task<UnEnrollmentPipelineCommandResponse> Handle(UnEnrollmentPipelineCommandRequest request, CancellationToken cancellationToken)
        {
            try
            {
                // This check sits inside the try, so a cancelled token is reported as
                // InternalError instead of being thrown.
                cancellationToken.ThrowIfCancellationRequested();

                var ocmInformation = await ocmProvider.GetFirst(cancellationToken);
                // With no stored record there is nothing to detach. Result is NotFound, but the
                // keys are the generic error ones.
                if (ocmInformation is null)
                {
                    Log.Error("OCM information is not found");
                    return new UnEnrollmentPipelineCommandResponse { Result = HandlerResponse.ResultType.NotFound, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "An error occurred" };
                }

                // The reset value is derived from the record read above, before either remote call
                // runs.
                var defaultInformation = ocmInformation.GetDefault();

                // Get $apiKey
                var getApikeyResponse = await mediator.Send(new GetOcmApikeyQueryRequest { DeploymentId = ocmInformation.DeploymentId!, RegCode = ocmInformation.RegistrationCode!, ServerApi = ocmInformation.ServerApi }, cancellationToken).ConfigureAwait(false);

                // A key failure returns before any detach is sent. For example, a 409 from the key
                // query comes out as Error with the ENROLLED_TO_ANOTHER_ACCOUNT key.
                if (getApikeyResponse.Result != HandlerResponse.ResultType.Success)
                {
                    return new UnEnrollmentPipelineCommandResponse { Result = getApikeyResponse.Result, ResponseKey = getApikeyResponse.ResponseKey, ResponseMessage = getApikeyResponse.ResponseMessage };
                }

                // Send Unenrollment request
                var unEnrollRequest = new UnEnrollCommandRequest
                {
                    ApiKey = getApikeyResponse.ApiKey,
                    DeploymentId = ocmInformation.DeploymentId,
                    ServerApi = ocmInformation.ServerApi
                };

                // The detach uses the key just obtained, together with the same deployment id and
                // server address as the key query.
                var unEnrollResponse = await mediator.Send(unEnrollRequest, cancellationToken).ConfigureAwait(false);

                // The local record is reset only once the console has detached, so a key or
                // detach failure keeps the stored values needed for a retry.
                if (unEnrollResponse.Result is HandlerResponse.ResultType.Success or HandlerResponse.ResultType.NotFound)
                {
                    // Reset Ocm information to default
                    var isUpdated = await ocmProvider.Update(defaultInformation!, cancellationToken);
                    // If the reset fails after the console has detached, the pipeline still
                    // reports InternalError even though the remote detach succeeded.
                    if (!isUpdated)
                    {
                        Log.Error("An error has occurred updating ocm db entry");
                        return new UnEnrollmentPipelineCommandResponse { Result = HandlerResponse.ResultType.InternalError, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "An error occurred" };
                    }
                }
                
                // A 404 from the console counts as success, since the deployment is already
                // unknown there and the local reset has happened.
                return unEnrollResponse.Result switch
                {
                    HandlerResponse.ResultType.Success or HandlerResponse.ResultType.NotFound => new UnEnrollmentPipelineCommandResponse
                    {
                        Result = HandlerResponse.ResultType.Success,
                        ResponseKey = "REST_API_MSG_SUCCESS",
                        ResponseMessage = "Successful request"
                    },
                    _ => new UnEnrollmentPipelineCommandResponse
                    {
                        Result = unEnrollResponse.Result,
                        ResponseKey = unEnrollResponse.ResponseKey,
                        ResponseMessage = unEnrollResponse.ResponseMessage
                    }
                };
            }
            catch (Exception ex)
            {
                // Catches repository exceptions and anything thrown through mediator.Send, such as
                // the cancellation check in UnEnrollCommandHandler.
                Log.Error(ex, "An error has occurred");
                return new UnEnrollmentPipelineCommandResponse { Result = HandlerResponse.ResultType.InternalError, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "An error occurred" };
            }
        }
    }
}
