/*
 * Retrieves the stored license through a MediatR GetLicenseQueryRequest and turns the handler
 * response into a GetLicenseResultDto. The handler result is classified first: BadRequest maps to
 * NotFound, and any other non-Success result maps to Error. Only a Success response whose license
 * validation is Ok yields a populated LicenseDto. In it, null string fields become empty strings
 * and the developer limit is read from the license content by the activation validator. Any
 * exception becomes a generic Error result.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using jalridex.mdcs.common;
using jalridex.mdcs.license.client;
using Jalridex.Mddso.Api.Licensing.Interfaces;
using Jalridex.Mddso.Api.Models.Licensing;

namespace Jalridex.Mddso.Api.Licensing.Classes;

public class GetLicenseCommand(ILogger<GetLicenseCommand> logger, IMediator mediator,
    ILicenseActivationValidator licenseActivationValidator) : IGetLicenseCommand
{
    public async Task<GetLicenseResultDto> Execute(UserInfo userInfo, CancellationToken cancellationToken = default)
    {
        // Runs outside the try, so a token already cancelled on entry throws to the caller rather
        // than being turned into an Error result.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var response = await mediator.Send(new GetLicenseQueryRequest(), cancellationToken);

            switch (response.Result)
            {
                case HandlerResponse.ResultType.BadRequest:
                    logger.LogError("Required license key is not given");
                    return new GetLicenseResultDto
                    {
                        Result = GetLicenseResultDto.ResultType.NotFound,
                        ResponseMessage = "Required license key is not given"
                    };

                // This not pattern matches every result other than Success, so only Success
                // responses continue past the switch; BadRequest is listed first so it is handled
                // by its own case.
                case not HandlerResponse.ResultType.Success:
                    logger.LogError("Failed to retrieve license: {Message}", response.ResponseMessage);
                    return new GetLicenseResultDto
                    {
                        Result = GetLicenseResultDto.ResultType.Error,
                        ResponseMessage = response.ResponseMessage
                    };
            }

            // Through the null-conditional, a missing LicenseValidation fails the is check and
            // falls through to the failure path below, just as any result other than Ok does.
            if (response.LicenseValidation?.ValidationResult is LicenseValidationDto.ValidationResultType.Ok)
            {
                // ExtractMaxDevelopers returns 0 when no line starts with "max_developers: "
                // followed by digits, or when the digits do not fit in an int; for example a line
                // "max_developers: 25" gives 25.
                var maxDevelopers = string.IsNullOrEmpty(response.LicenseContent)
                    ? 0
                    : licenseActivationValidator.ExtractMaxDevelopers(response.LicenseContent);

                logger.LogInformation("License successfully retrieved and validated");
                return new GetLicenseResultDto
                {
                    Result = GetLicenseResultDto.ResultType.Success,
                    ResponseMessage = "License successfully retrieved and validated",
                    License = new LicenseDto
                    {
                        ActivationKey = response.ActivationKey ?? string.Empty,
                        LicenseContent = response.LicenseContent ?? string.Empty,
                        DeploymentId = response.DeploymentId ?? string.Empty,
                        CurrentDeploymentId = response.CurrentDeploymentId ?? string.Empty,
                        Expiration = response.Expiration,
                        ProductId = response.ProductId ?? string.Empty,
                        ProductName = response.ProductName ?? string.Empty,
                        MaxDevelopers = maxDevelopers
                    }
                };
            }

            logger.LogError("License validation failed: {ValidationResult}", response.LicenseValidation?.ValidationResult);
            return new GetLicenseResultDto
            {
                Result = GetLicenseResultDto.ResultType.Error,
                ResponseMessage = $"License validation failed: {response.LicenseValidation?.ValidationResult}"
            };
        }
        catch (Exception exception)
        {
            // The message returned to the caller is fixed; the exception detail goes only to the
            // log.
            logger.LogError(exception, "Error retrieving or validating license");
            return new GetLicenseResultDto
            {
                Result = GetLicenseResultDto.ResultType.Error,
                ResponseMessage = "Error retrieving or validating license"
            };
        }
    }
}
