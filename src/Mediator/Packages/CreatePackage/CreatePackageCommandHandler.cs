/*
 * Creates a package by passing the request's Package straight to the repository, with no checks of
 * its own. Success is returned whenever CreatePackage completes. Any exception is logged with the
 * package name and reported as InternalError with a fixed message.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Repositories;

namespace Jalridex.Mddso.Api.Mediator.Packages.CreatePackage;

/// <summary>
/// Handles the CreatePackageCommandRequest.
/// </summary>
public class CreatePackageCommandHandler(
    IPackageRepository packagesRepository,
    ILogger<CreatePackageCommandHandler> logger) 
    : IRequestHandler<CreatePackageCommandRequest, CreatePackageCommandResponse>
{
    private readonly IPackageRepository _packagesRepository = packagesRepository;
    private readonly ILogger<CreatePackageCommandHandler> _logger = logger;

    public async Task<CreatePackageCommandResponse> Handle(CreatePackageCommandRequest request, CancellationToken cancellationToken)
    {
        try
        {
            await _packagesRepository.CreatePackage(request.Package, cancellationToken);

            // The response carries no identifier or entity, only the result and the message.
            return new CreatePackageCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseMessage = "Package created successfully"
            };
        }
        catch (Exception ex)
        {
            // The exception details go only to the log; the caller sees a fixed message.
            _logger.LogError(ex, "Error creating package: {PackageName}", request.Package.Name);
            return new CreatePackageCommandResponse
            {
                Result = HandlerResponse.ResultType.InternalError,
                ResponseMessage = "An error occurred while creating the package."
            };
        }
    }
}
