using System.Net;
using System.Net.Http.Headers;
using MediatR;
using jalridex.mdcs.common;
using Serilog;

namespace Jalridex.Mddso.Api.Mediator.Ocm.Enroll;

/// <summary>
/// Command handler used to enroll the device using and api key
/// </summary>
public class EnrollCommandHandler : IRequestHandler<EnrollCommandRequest, EnrollCommandResponse>
{
    private readonly IHttpClientFactory restClientFactory;

    public EnrollCommandHandler(IHttpClientFactory restClientFactory)
    {
        this.restClientFactory = restClientFactory;
    }

    /// <summary>
    /// Entry point to handling the EnrollCommandRequest
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>
    /// Handler's response.
    /// </returns>
    /// <exception cref="OperationCanceledException">When the operation is canceled using HttpContext.RequestAborted</exception>
    public async Task<EnrollCommandResponse> Handle(EnrollCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var addressUri = new Uri(request.ServerApi + "/console/" + request.DeploymentId + "/1/config");
        var httpClient = restClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Put, addressUri);
        requestMessage.AddHeader("api-key", request.ApiKey);
        requestMessage.AddHeader("version", request.MdsscVersion);
        requestMessage.AddHeader("product-type", "MDSSC");
        // The body is always an empty config object. If serialization returns null, an empty
        // string is sent instead.
        requestMessage.Content = new StringContent(JsonParser<OcmInstanceConfig>.Serialize(new OcmInstanceConfig()) ?? string.Empty, new MediaTypeHeaderValue("application/json"));
        try
        {
            // Cancellation during the send is caught by the general catch below and returned as
            // InternalError, not rethrown.
            using var response = await httpClient.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                return new EnrollCommandResponse
                {
                    Result = HandlerResponse.ResultType.Success,
                    ResponseKey = "REST_API_MSG_SUCCESS",
                    ResponseMessage = "Successful request"
                };
            }
            else
            {
                // The body is read only for failed responses, so the Conflict, Unauthorized and
                // BadRequest cases can log what the server returned.
                var content = await response.Content.ReadAsStringAsync(cancellationToken);
                switch (response.StatusCode)
                {
                    case HttpStatusCode.Conflict:
                        Log.Error(content);
                        return new EnrollCommandResponse
                        {
                            Result = HandlerResponse.ResultType.Error,
                            ResponseKey = "REST_API_MSG_ENROLLED_TO_ANOTHER_ACCOUNT",
                            ResponseMessage = "Enrolled to another account."
                        };
                    case HttpStatusCode.Unauthorized:
                        Log.Error(content);
                        return new EnrollCommandResponse
                        {
                            Result = HandlerResponse.ResultType.Error,
                            ResponseKey = "REST_API_MSG_UNAUTHORIZED",
                            ResponseMessage = "Request is unauthorized"
                        };
                    // A 403 is reported as an unauthorized error, so the pipeline does not
                    // mark the deployment as enrolled.
                    case HttpStatusCode.Forbidden:
                        return new EnrollCommandResponse
                        {
                            Result = HandlerResponse.ResultType.Error,
                            ResponseKey = "REST_API_MSG_UNAUTHORIZED",
                            ResponseMessage = "Request is unauthorized"
                        };
                    case HttpStatusCode.BadRequest:
                        Log.Error(content);
                        return new EnrollCommandResponse
                        {
                            Result = HandlerResponse.ResultType.Error,
                            ResponseKey = "REST_API_MSG_INVALID_CONFIG",
                            ResponseMessage = "Invalid configuration."
                        };
                    // Other status codes are not logged and come back as InternalError.
                    default:
                        return new EnrollCommandResponse
                        {
                            Result = HandlerResponse.ResultType.InternalError,
                            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                            ResponseMessage = "An error occurred"
                        };
                }
            }
        }
        catch (Exception ex)
        {
            // Network failures, timeouts and cancellation all end here and fall through to the
            // InternalError response below.
            Log.Error(ex, "An error has occurred when trying to reach OCM server api:{ocmServerApi}",request.ServerApi );
        }

        return new EnrollCommandResponse
        {
            Result = HandlerResponse.ResultType.InternalError,
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            ResponseMessage = "An error occurred"
        };
    }

    /// <summary>
    /// Has no members, so the enroll PUT body contains no settings.
    /// </summary>
    [Serializable]
    internal sealed class OcmInstanceConfig
    {
    }
}

/// <summary>
/// Request that will enroll the product using the provded api key
/// </summary>
public sealed class EnrollCommandRequest : IRequest<EnrollCommandResponse>
{
    /// <summary>
    /// The base OCM address of the server instance that will be used when making api requests
    /// </summary>
    public required string ServerApi { get; init; }

    /// <summary>
    /// The unique id that identifies the product in the scope of OCM. This is used when making api calls
    /// </summary>
    public required string DeploymentId { get; init; }

    /// <summary>
    /// The OCM api key to include in the header of the HTTP request
    /// </summary>
    public required string ApiKey { get; init; }

    /// <summary>
    /// The version of the product that is making the api call
    /// </summary>
    public required string MdsscVersion { get; init; }
}

/// <summary>
/// Response object returned from an EnrollCommandRequest 
/// </summary>
public sealed class EnrollCommandResponse : HandlerResponse
{
}
