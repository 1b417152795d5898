/*
 * Answers a mediator query for how to update one stored package. It loads the package by its
 * identifier and passes the package's ecosystem and name to PackageUpdateInstructionFormatter,
 * which produces a command and a message that are returned with the package id. A package that is
 * not found becomes NotFound. Any exception, cancellation included, becomes InternalError instead
 * of reaching the caller.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Helpers.Packages;

namespace Jalridex.Mddso.Api.Mediator.Packages.GetPackageUpdateInstructions;

public class GetPackageUpdateInstructionsQueryHandler : IRequestHandler<GetPackageUpdateInstructionsQueryRequest, GetPackageUpdateInstructionsQueryResponse>
{
    private readonly ILogger<GetPackageUpdateInstructionsQueryHandler> _logger;
    private readonly IPackageRepository _packagesRepository;

    public GetPackageUpdateInstructionsQueryHandler(IPackageRepository packagesRepository,
        ILogger<GetPackageUpdateInstructionsQueryHandler> logger)
    {
        _packagesRepository = packagesRepository;
        _logger = logger;
    }

    public async Task<GetPackageUpdateInstructionsQueryResponse> Handle(GetPackageUpdateInstructionsQueryRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var package = await _packagesRepository.GetPackageById(request.Id, cancellationToken);
            // A null result is the only not-found signal, and that response leaves PackageId,
            // Ecosystem, Command and Message null.
            if (package == null)
            {
                _logger.LogWarning("Package with ID {PackageId} not found", request.Id);
                return new GetPackageUpdateInstructionsQueryResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseMessage = "Package not found"
                };
            }

            // The formatter receives only the ecosystem and name, so the stored version plays no
            // part in the instruction.
            var updateInstruction = PackageUpdateInstructionFormatter.Format(package.Ecosystem, package.Name);

            return new GetPackageUpdateInstructionsQueryResponse
            {
                Result = HandlerResponse.ResultType.Success,
                PackageId = package.Id,
                Ecosystem = package.Ecosystem,
                Command = updateInstruction.Command,
                Message = updateInstruction.Message
            };
        }
        catch (Exception e)
        {
            // Catching Exception also catches OperationCanceledException, so a cancelled request
            // is reported as InternalError rather than rethrown.
            _logger.LogError(e, "Error retrieving update instructions for package ID {PackageId}", request.Id);
            return new GetPackageUpdateInstructionsQueryResponse
            {
                Result = HandlerResponse.ResultType.InternalError,
                ResponseMessage = "An error occurred while retrieving package update instructions."
            };
        }
    }
}
