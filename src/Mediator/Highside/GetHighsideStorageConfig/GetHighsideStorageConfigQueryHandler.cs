/*
 * Answers the storage-configuration query by loading highside configurations from the config
 * service, without invalid ones, and projecting each into a DTO for the response. The result is
 * always reported as Success, with an empty list when the service returns no configurations.
 */
using System.Linq;
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Services.Interfaces;
using Jalridex.Mddso.Api.Dtos.Settings.Highside;

namespace Jalridex.Mddso.Api.Mediator.Highside.GetHighsideStorageConfig;

public class GetHighsideStorageConfigQueryHandler(
    IHighsideConfigService highsideConfigService,
    ILogger<GetHighsideStorageConfigQueryHandler> logger
) : IRequestHandler<GetHighsideStorageConfigQuery, GetHighsideStorageConfigQueryResponse>
{
    public async Task<GetHighsideStorageConfigQueryResponse> Handle(
        GetHighsideStorageConfigQuery request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Passing includeInvalid false asks the service to leave out configurations marked
        // invalid.
        var highsideConfigurations = await highsideConfigService.GetAllHighsideConfigs(includeInvalid: false, cancellationToken);

        var dtos = highsideConfigurations.Select(c => new HighsideConfigurationDto
        {
            Id = c.Id,
            StorageId = c.StorageId,
            StorageName = c.StorageName,
            LowsideStorageName = c.LowsideStorageName,
            LowsideProtocolType = c.LowsideProtocolType,
            Valid = c.Valid
        }).ToList();

        // ToList above runs the projection once, so Count here and the returned sequence do not
        // enumerate it again.
        logger.LogInformation("Retrieved {Count} highside storage configurations.", dtos.Count);

        return new GetHighsideStorageConfigQueryResponse()
        {
            Result = HandlerResponse.ResultType.Success,
            Configurations = dtos
        };
    }
}
