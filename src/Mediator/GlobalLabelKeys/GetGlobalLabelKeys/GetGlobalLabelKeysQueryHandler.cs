/*
 * Returns all global label keys from the repository in one call, with no paging or filtering.
 * Success carries a fixed message. On any exception the error is logged and InternalError is
 * returned with an empty list, so a failure never yields a partial result.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Services.Interfaces;
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.GlobalLabelKeys.GetGlobalLabelKeys;

public class GetGlobalLabelKeysQueryHandler : IRequestHandler<GetGlobalLabelKeysQueryRequest, GetGlobalLabelKeysQueryResponse>
{
    private readonly IGlobalLabelKeysRepository _globalLabelKeysRepository;
    private readonly ILogger<GetGlobalLabelKeysQueryHandler> _logger;

    public GetGlobalLabelKeysQueryHandler(
        IGlobalLabelKeysRepository globalLabelKeysRepository,
        ILogger<GetGlobalLabelKeysQueryHandler> logger)
    {
        _globalLabelKeysRepository = globalLabelKeysRepository;
        _logger = logger;
    }

    public async Task<GetGlobalLabelKeysQueryResponse> Handle(GetGlobalLabelKeysQueryRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var globalKeys = await _globalLabelKeysRepository.GetAllGlobalLabelKeys(cancellationToken);

            return new GetGlobalLabelKeysQueryResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseMessage = "Global label keys retrieved successfully.",
                GlobalKeys = globalKeys
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving global label keys: {ErrorMessage}", ex.Message);

            // Unlike the add, update and delete handlers, this one keeps the exception text in the
            // log and sends only a generic message to the caller.
            return new GetGlobalLabelKeysQueryResponse
            {
                Result = HandlerResponse.ResultType.InternalError,
                ResponseMessage = "An error occurred while retrieving global label keys.",
                GlobalKeys = []
            };
        }
    }
}
