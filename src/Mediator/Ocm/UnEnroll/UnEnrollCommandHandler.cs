/*
 * Sends a POST detach request for one deployment to the OCM server, authenticated with an api-key
 * header, and turns the reply into a response object. Only the send and the reading of the reply
 * sit inside the try. Failures while building the request therefore reach the caller as
 * exceptions, while send failures are logged and become InternalError.
 */
using MediatR;
using RestClient = jalridex.mdcs.common.RestRequest;
using jalridex.mdcs.common;

namespace Jalridex.Mddso.Api.Mediator.Ocm.UnEnroll
{
    public class UnEnrollCommandHandler : IRequestHandler<UnEnrollCommandRequest, UnEnrollCommandResponse>
    {
        private IHttpClientFactory restClientFactory;

        public UnEnrollCommandHandler(IHttpClientFactory restClientFactory)
        {
            this.restClientFactory = restClientFactory;
        }

        /// <summary>
        /// Handles the unenroll command
        /// Returns UnEnrollCommandResponse with Result property set to one of the followings:
        /// Success: OCM returns '200' successful request
        /// Error: OCM returns '401' unauthorized request
        /// NotFound: OCM returns '404'
        /// InternalError: OCM returns other error or Exception occurred
        /// </summary>
        /// <param name="request">The unenroll command request.</param>
        /// <returns>Response from leaving OCM.</returns>
        public async Task<UnEnrollCommandResponse> Handle(UnEnrollCommandRequest request, CancellationToken cancellationToken)
        {
            // An already-cancelled token throws to the caller here, outside the try.
            cancellationToken.ThrowIfCancellationRequested();

            // For ServerApi s and DeploymentId 42 the address is s/console/42/detach, without the
            // MDSSC segment that the key query uses. A value that is not an absolute URI throws
            // here.
            var uri = new Uri($"{request.ServerApi}/console/{request.DeploymentId}/detach");
            var httpClient = restClientFactory.CreateClient(HttpClientName.BasicClient);
            using var requestMessage = new RestClient(HttpMethod.Post, uri);
            requestMessage.AddHeader("api-key", request.ApiKey);

            try
            {
                using HttpResponseMessage response = await httpClient.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    return new UnEnrollCommandResponse { Result = HandlerResponse.ResultType.Success, ResponseKey = "REST_API_MSG_SUCCESS", ResponseMessage = "Successful request" };
                }

                // The body is read only after the success check, so it is logged in every non-2xx
                // branch below.
                string errorMessage = await response.Content.ReadAsStringAsync(cancellationToken);

                switch (response.StatusCode)
                {
                    case System.Net.HttpStatusCode.Unauthorized:
                        Serilog.Log.Error(errorMessage);
                        return new UnEnrollCommandResponse { Result = HandlerResponse.ResultType.Error, ResponseKey = "REST_API_MSG_UNAUTHORIZED", ResponseMessage = "Request is unauthorized" };
                    // NotFound is kept separate so that the unenrollment pipeline can still reset
                    // its local record when the console no longer knows the deployment.
                    case System.Net.HttpStatusCode.NotFound:
                        // Leave anyway
                        Serilog.Log.Error(errorMessage);
                        return new UnEnrollCommandResponse { Result = HandlerResponse.ResultType.NotFound, ResponseKey = "REST_API_MSG_INSTANCE_NOT_FOUND", ResponseMessage = "Instance not found." };
                    // Any other status, for example 403 or 500, becomes InternalError with the
                    // generic key.
                    default:
                        Serilog.Log.Error(errorMessage);
                        return new UnEnrollCommandResponse { Result = HandlerResponse.ResultType.InternalError, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "An error occurred" };
                }
            }
            catch (Exception ex)
            {
                // Catches failures from sending the request or reading the reply, including
                // cancellation during the send.
                Serilog.Log.Error(ex, "An error has occurred when trying to reach OCM server api:{ocmServerApi}", request.ServerApi);
            }

            return new UnEnrollCommandResponse { Result = HandlerResponse.ResultType.InternalError, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "An error occurred" };
        }
    }
}
