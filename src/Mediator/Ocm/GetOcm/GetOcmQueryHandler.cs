/*
 * Reads the stored OCM record through the repository and wraps it in a response object. A
 * repository exception does not escape: it is logged and turned into an InternalError response.
 */
using MediatR;
using Serilog;
using jalridex.mdss.database.common;

namespace Jalridex.Mddso.Api.Mediator.Ocm.GetOcm
{
    public class GetOcmQueryHandler : IRequestHandler<GetOcmQueryRequest, GetOcmQueryResponse>
    {
        private IOcmInformationRepository ocmProvider;

        public GetOcmQueryHandler(IOcmInformationRepository ocmProvider)
        {
            this.ocmProvider = ocmProvider;
        }

        public async Task<GetOcmQueryResponse> Handle(GetOcmQueryRequest request, CancellationToken cancellationToken)
        {
            // Cancellation is checked outside the try, so an already-cancelled token throws to the
            // caller instead of becoming InternalError.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // The record is not checked for null, so an empty result still comes back as
                // Success.
                var ocmInformation = await ocmProvider.GetFirst(cancellationToken).ConfigureAwait(false);

                return new GetOcmQueryResponse
                {
                    Result = HandlerResponse.ResultType.Success,
                    ResponseKey = "REST_API_MSG_SUCCESS",
                    ResponseMessage = "Successful request",
                    OcmInformation = ocmInformation
                };
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error has occurred");
            }

            return new GetOcmQueryResponse
            {
                Result = HandlerResponse.ResultType.InternalError,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
    }
}
