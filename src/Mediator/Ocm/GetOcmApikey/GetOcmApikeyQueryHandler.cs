/*
 * Asks the OCM server for an API key by sending a GET that carries the registration code as a
 * header, then turns the HTTP reply into a response object. A successful result needs a 2xx reply
 * with both a version header and a new-api-key header. Other outcomes map to Error or
 * InternalError keys, which callers such as the unenrollment pipeline pass on unchanged. Every
 * exception is caught and logged with the server address, then reported as InternalError; this
 * includes cancellation and a malformed server address.
 */
using MediatR;
using RestClient = jalridex.mdcs.common.RestRequest;
using jalridex.mdcs.common;

namespace Jalridex.Mddso.Api.Mediator.Ocm.GetOcmApikey
{
    public class GetOcmApikeyQueryHandler : IRequestHandler<GetOcmApikeyQueryRequest, GetOcmApikeyQueryResponse>
    {
        private IHttpClientFactory restClientFactory;

        public GetOcmApikeyQueryHandler(IHttpClientFactory restClientFactory)
        {
            this.restClientFactory = restClientFactory;
        }

        /// <summary>
        /// Handles the query to get api-key from OCM server api
        /// Returns GetOcmApikeyQueryResponse with Result property set to one of the followings:
        /// Success: OCM returns '200' successful request with version and api-key headers
        /// Error: OCM returns '401', '403' or '409', or a successful response lacks the headers
        /// InternalError: OCM returns other error or Exception occurred
        /// </summary>
        /// <param name="request">The query request.</param>
        /// <returns>Response with the api-key from OCM.</returns>
        public async Task<GetOcmApikeyQueryResponse> Handle(GetOcmApikeyQueryRequest request, CancellationToken cancellationToken)
        {
            try
            {
                // This check sits inside the try, so a cancelled token ends as the InternalError
                // response at the end instead of an exception.
                cancellationToken.ThrowIfCancellationRequested();

                // For ServerApi s and DeploymentId 42 the address is s/console/MDSSC/42/regCode. A
                // value that does not form an absolute URI throws here and is caught below.
                var uri = new Uri($"{request.ServerApi}/console/MDSSC/{request.DeploymentId}/regCode");
                // A client is created on each call from the injected factory under the BasicClient
                // name.
                var httpClient = restClientFactory.CreateClient(HttpClientName.BasicClient);
                using var requestMessage = new RestClient(HttpMethod.Get, uri);

                requestMessage.Headers.Add("reg-code", request.RegCode);
                using HttpResponseMessage response = await httpClient.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false);

                try
                {
                    if (response.IsSuccessStatusCode)
                    {
                        string? cmVersion = null;
                        // If a header is repeated, only its first value is used. A missing header
                        // leaves the value null.
                        if (response.Headers.TryGetValues("version", out var userAgentHeaders))
                        {
                            cmVersion = userAgentHeaders.First();
                        }

                        string? apiKey = null;
                        if (response.Headers.TryGetValues("new-api-key", out var newApiKeyHeaders))
                        {
                            apiKey = newApiKeyHeaders.First();
                        }

                        if (cmVersion != null && apiKey != null)
                        {
                            return new GetOcmApikeyQueryResponse { Result = HandlerResponse.ResultType.Success, ResponseKey = "REST_API_MSG_SUCCESS", ResponseMessage = "Successful request", CmVersion = cmVersion, ApiKey = apiKey };
                        }
                        // This Error uses the same generic error key as InternalError, so only
                        // Result tells it apart from a server failure.
                        return new GetOcmApikeyQueryResponse { Result = HandlerResponse.ResultType.Error, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "An error occurred" };

                    }

                    // The body is read and logged for every non-2xx status before the status is
                    // mapped, so the log keeps the server's own message.
                    string errorMessage = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

                    Serilog.Log.Error(errorMessage);

                    // For example, a 404 or 500 falls to the default arm and becomes
                    // InternalError, while 409 gets its own key.
                    return response.StatusCode switch
                    {
                        System.Net.HttpStatusCode.Unauthorized => new GetOcmApikeyQueryResponse { Result = HandlerResponse.ResultType.Error, ResponseKey = "REST_API_MSG_UNAUTHORIZED", ResponseMessage = "Request is unauthorized" },
                        System.Net.HttpStatusCode.Forbidden => new GetOcmApikeyQueryResponse { Result = HandlerResponse.ResultType.Error, ResponseKey = "REST_API_MSG_OCM_FORBIDDEN", ResponseMessage = "Request is forbidden, please check URL." },
                        System.Net.HttpStatusCode.Conflict => new GetOcmApikeyQueryResponse { Result = HandlerResponse.ResultType.Error, ResponseKey = "REST_API_MSG_ENROLLED_TO_ANOTHER_ACCOUNT", ResponseMessage = "Enrolled to another account." },
                        _ => new GetOcmApikeyQueryResponse { Result = HandlerResponse.ResultType.InternalError, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "An error occurred" },
                    };
                }
                finally
                {
                    response?.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The template records ServerApi as a structured property, so a failed call can be
                // matched to the address that was tried.
                Serilog.Log.Error(ex, "An error has occurred when trying to reach OCM server api:{ocmServerApi}", request.ServerApi);
            }

            return new GetOcmApikeyQueryResponse { Result = HandlerResponse.ResultType.InternalError, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "An error occurred" };
        }
    }
}
