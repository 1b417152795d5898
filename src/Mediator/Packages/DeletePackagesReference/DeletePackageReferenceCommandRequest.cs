/*
 * Removes one connection/repository/reference entry from a stored package, and deletes the whole
 * package when no entries would remain. The handler talks to other handlers only through the
 * mediator: it loads the package with GetPackageByIdQueryRequest, filters its Repositories in
 * memory, then sends either DeletePackageCommandRequest or UpdatePackageCommandRequest. Only the
 * Result and ResponseMessage from HandlerResponse are returned.
 */
using MediatR;
using Jalridex.Mddso.Api.Mediator.Packages.DeletePackage;
using Jalridex.Mddso.Api.Mediator.Packages.GetPackageById;
using Jalridex.Mddso.Api.Mediator.Packages.UpdatePackage;

using Mddso.Common.Models.Packages;

namespace Jalridex.Mddso.Api.Mediator.Packages.DeletePackagesReference
{
    public class DeletePackageReferenceCommandRequest : IRequest<DeletePackageReferenceCommandResponse>
    {
        public required string PackageId { get; init; }
        public required string Connection { get; init; }
        public required string Repository { get; init; }
        public required string Reference { get; init; }
    }

    public class DeletePackageReferenceCommandResponse : HandlerResponse
    {
    }

    public class DeletePackageReferenceCommandHandler(
        IMediator mediator,
        ILogger<DeletePackageReferenceCommandHandler> logger
    ) : IRequestHandler<DeletePackageReferenceCommandRequest, DeletePackageReferenceCommandResponse>
    {
        private readonly IMediator _mediator = mediator;
        private readonly ILogger<DeletePackageReferenceCommandHandler> _logger = logger;

        public async Task<DeletePackageReferenceCommandResponse> Handle(DeletePackageReferenceCommandRequest request, CancellationToken cancellationToken)
        {
            // A request that is already cancelled throws here, before any lookup, delete or update
            // is sent.
            cancellationToken.ThrowIfCancellationRequested();


            var getPackageResult = await _mediator.Send(new GetPackageByIdQueryRequest { Id = request.PackageId }, cancellationToken);
            // Any result other than Success is reported as NotFound, including an InternalError
            // from the lookup.
            if (getPackageResult.Result != HandlerResponse.ResultType.Success || getPackageResult.Package == null)
            {
                _logger.LogWarning("Package {PackageId} not found, skipping reference removal.", request.PackageId);
                return new DeletePackageReferenceCommandResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseMessage = "Package not found."
                };
            }

            var package = getPackageResult.Package;
            // An entry is dropped only when all three fields are equal to the request's values,
            // using ordinal string equality. For example, entries A/r1/main and A/r1/dev with a
            // request for A/r1/main leave one entry, so the package is updated. If no entry
            // matches, the list keeps every entry and the update is still sent.
            var updatedRepositories = package.Repositories?.Where(r =>
                !(r.Connection == request.Connection &&
                  r.Repository == request.Repository &&
                  r.Reference == request.Reference))
                .ToList();

            // A package whose Repositories is null takes this branch as well, so it is deleted
            // rather than updated.
            if (updatedRepositories is null || updatedRepositories.Count == 0)
            {
                var deletePackageResult = await _mediator.Send(new DeletePackageCommandRequest { PackageId = request.PackageId }, cancellationToken);
                if (deletePackageResult.Result == HandlerResponse.ResultType.Success)
                {
                    _logger.LogInformation("Deleted package {PackageId} as it had no references left.", request.PackageId);
                    return new DeletePackageReferenceCommandResponse
                    {
                        Result = HandlerResponse.ResultType.Success,
                        ResponseMessage = "Package deleted."
                    };
                }

                _logger.LogError("Failed to delete package {PackageId}: {ErrorMessage}", request.PackageId, deletePackageResult.ResponseMessage);
                return new DeletePackageReferenceCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage = "Failed to delete package."
                };
            }

            package.Repositories = updatedRepositories;

            // The fetched package object already holds the filtered list, so the whole entity is
            // sent back with the remaining entries.
            var updateResult = await _mediator.Send(new UpdatePackageCommandRequest { Package = package }, cancellationToken);
            if (updateResult.Result == HandlerResponse.ResultType.Success)
            {
                _logger.LogInformation("Updated package {PackageId}, removed reference {Connection}/{Repository}/{Reference}", request.PackageId, request.Connection, request.Repository, request.Reference);
                return new DeletePackageReferenceCommandResponse
                {
                    Result = HandlerResponse.ResultType.Success,
                    ResponseMessage = "Reference removed."
                };
            }

            _logger.LogError("Failed to update package {PackageId}: {ErrorMessage}",
                request.PackageId, updateResult.ResponseMessage);
            return new DeletePackageReferenceCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Failed to update package."
            };
        }
    }
}
