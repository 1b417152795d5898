// Stand-in for the maker's licence-client library (jalridex.mdcs.license.client), a gRPC client of the licence server.
using Grpc.Core;
using jalridex.mdcs.common;
using MediatR;
using Microsoft.Extensions.Logging;

namespace jalridex.mdcs.license.client;

/// <summary>
/// Answers <see cref="GetLicenseQueryRequest"/> by asking the licence client. A licence is only
/// reported valid when the licence server vouches for it; with no installed licence the answer is
/// BadRequest, and a transport failure is an Error.
/// </summary>
public sealed class GetLicenseQueryHandler(ILicenseClient licenseClient, ILogger<GetLicenseQueryHandler> logger)
    : IRequestHandler<GetLicenseQueryRequest, GetLicenseQueryResponse>
{
    public async Task<GetLicenseQueryResponse> Handle(GetLicenseQueryRequest request, CancellationToken cancellationToken)
    {
        LicenseResponse license;
        try
        {
            license = await licenseClient.GetLicense(new GetLicenseRequest(), cancellationToken);
        }
        catch (RpcException exception)
        {
            logger.LogError(exception, "Licence server call failed");
            return new GetLicenseQueryResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Unable to reach the licence server: " + exception.Status.Detail
            };
        }

        if (string.IsNullOrWhiteSpace(license.ActivationKey) && string.IsNullOrWhiteSpace(license.LicenseContent))
        {
            return new GetLicenseQueryResponse
            {
                Result = HandlerResponse.ResultType.BadRequest,
                ResponseMessage = "No licence key is set",
                LicenseValidation = new LicenseValidationDto
                {
                    ValidationResult = LicenseValidationDto.ValidationResultType.NotActivated,
                    Message = "No licence is activated"
                }
            };
        }

        // The licence server returned content but did not confirm it: it is reported, never
        // validated here, so it cannot pass a licence check.
        string? currentDeploymentId = null;
        try
        {
            currentDeploymentId = (await licenseClient.GetCurrentDeploymentId(cancellationToken)).DeploymentId;
        }
        catch (RpcException exception)
        {
            logger.LogWarning(exception, "Deployment id is not available");
        }

        return new GetLicenseQueryResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseMessage = "Licence retrieved but not validated by the licence server",
            ActivationKey = license.ActivationKey,
            LicenseContent = license.LicenseContent,
            CurrentDeploymentId = currentDeploymentId,
            LicenseValidation = new LicenseValidationDto
            {
                ValidationResult = LicenseValidationDto.ValidationResultType.Invalid,
                Message = "The licence server did not confirm this licence"
            }
        };
    }
}
