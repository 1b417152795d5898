namespace Jalridex.Mddso.Api.Mediator.Lowside.GetLowsideStorageConfig;

using global::Mddso.Common.Services.Interfaces;
using MediatR;
using Microsoft.Extensions.Logging;
using Jalridex.Mddso.Api.Dtos.Settings.Lowside;
using static Jalridex.Mddso.Api.Mediator.HandlerResponse;

/// <summary>
/// Query to get all lowside storage configurations.
/// </summary>
public class GetLowsideStorageConfigQuery : IRequest<GetLowsideStorageConfigQueryResponse>;

/// <summary>
/// Response to the <see cref="GetLowsideStorageConfigQuery"/> request.
/// </summary>
public class GetLowsideStorageConfigQueryResponse : HandlerResponse
{
    /// <summary>
    /// Gets the response's contents.
    /// </summary>
    public IEnumerable<LowsideConfigurationDto> Configurations { get; init; } = [];
}

/// <summary>
/// Handles the <see cref="GetLowsideStorageConfigQuery"/> request.
/// </summary>
public class GetLowsideStorageConfigQueryHandler : IRequestHandler<GetLowsideStorageConfigQuery, GetLowsideStorageConfigQueryResponse>
{
    private readonly ILowsideConfigService _lowsideConfigService;
    private readonly ILogger<GetLowsideStorageConfigQueryHandler> _logger;

    /// <summary>
    /// Instantiates a new instance of the <see cref="GetLowsideStorageConfigQueryHandler"/> class.
    /// </summary>
    /// <param name="lowsideConfigService">The service for handling lowside storage configurations.</param>
    /// <param name="logger">The logger.</param>
    public GetLowsideStorageConfigQueryHandler(ILowsideConfigService lowsideConfigService, ILogger<GetLowsideStorageConfigQueryHandler> logger)
    {
        _lowsideConfigService = lowsideConfigService;
        _logger = logger;
    }

    /// <summary>
    /// Handles the get lowside storage configs command.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The response to the query.</returns>
    public async Task<GetLowsideStorageConfigQueryResponse> Handle(GetLowsideStorageConfigQuery request, CancellationToken cancellationToken)
    {
        // A cancelled request stops here, before the configuration service is called at all.
        cancellationToken.ThrowIfCancellationRequested();

        // The named argument leaves the earlier optional parameters of the service call at their
        // defaults.
        var configs = await _lowsideConfigService.GetAllLowsideConfigs(cancellationToken: cancellationToken);

        // Only the listed fields are copied into the DTO, so any other entity fields never leave
        // this handler. ToList runs the projection once, and that list supplies both the logged
        // count and the response.
        var prepared = configs.Select(c => new LowsideConfigurationDto
        {
            Id = c.Id,
            StorageId = c.StorageId,
            StorageName = c.StorageName,
            ProtocolType = c.ProtocolType,
            Valid = c.Valid
        }).ToList();

        // When no configurations exist, a count of zero is logged and an empty list is returned
        // with a Success result.
        _logger.LogInformation("Retrieved {Count} lowside storage configurations.", prepared.Count);

        return new GetLowsideStorageConfigQueryResponse
        {
            Result = ResultType.Success,
            Configurations = prepared
        };
    }
}
