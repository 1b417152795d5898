using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Asp.Versioning;

using Jalridex.Mddso.Api.Dtos.Version;
using Jalridex.Mddso.Api.Exceptions;
using Jalridex.Mddso.Api.Factories.Interfaces;

namespace Jalridex.Mddso.Api.Controllers;

/// <summary>
/// Provides an endpoint for retrieving the application build version details.
/// </summary>
[ApiController]
[Produces("application/json")]
[ApiVersion("1.0")]
[Route("api/[controller]")]
[Route("api/v{version:apiVersion}/[controller]")]
[Authorize(Policy = AuthorizationConstants.Policy.HasAdministrativePrivileges)]
[Tags(Constants.Versions.Tags.ManageVersions)]
public class VersionController : ControllerBase
{
    private readonly IVersionQueryFactory versionQueryFactory;
    private readonly ILogger<VersionController> logger;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="versionQueryFactory"><inheritdoc cref="IVersionQueryFactory" path="/summary"/></param>
    /// <param name="logger"><inheritdoc cref="ILogger" path="/summary"/></param>
    public VersionController(IVersionQueryFactory versionQueryFactory, ILogger<VersionController> logger)
    {
        this.versionQueryFactory = versionQueryFactory;
        this.logger = logger;
    }

    /// <summary>
    /// Handler for retrieving the application's build version details.
    /// </summary>
    /// <response code="200">Build version details retrieved.</response>
    /// <response code="404">Build version details could not be found.</response>
    [HttpGet]
    [EndpointSummary("Get application version")]
    public async Task<ActionResult<BuildVersionDto>> GetBuildVersion()
    {
        // Only UnableToRetrieveBuildVersionException is turned into a 404; any other exception
        // from the query propagates to the pipeline unchanged.
        try
        {
            var applicationBuildInfo = await versionQueryFactory
                .GetBuildVersionDtoQuery()
                .Execute();

            return Ok(applicationBuildInfo);
        }
        catch (UnableToRetrieveBuildVersionException ex)
        {
            // The exception message is logged for operators, while the caller gets a fixed text
            // that does not expose internal details.
            logger.LogError(ex, "Failed to retrieve build version. Details: {ExceptionDetails}", ex.Message);
            return NotFound("Failed to retrieve MetaDefender Software Supply Chain version.");
        }
    }
}
