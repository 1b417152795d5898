/*
 * Serves one GET endpoint, reachable under both an unversioned and a version-numbered route, that
 * returns a GetConfigurationDto built from EnvironmentVariable.DirectFileUploadSize. Every action
 * here requires the caller to satisfy the HasAdministrativePrivileges authorization policy.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Jalridex.Mddso.Api.Helpers;
using Jalridex.Mddso.Api.Mediator.Smtp.AddSmtpServer;

namespace Jalridex.Mddso.Api.Controllers;

/// <summary>
///     Endpoints with full server configuration
/// </summary>
[ApiController]
[ApiVersion("1.0")]
[Route("api/[controller]")]
[Route("api/v{version:apiVersion}")]
[Authorize(Policy = "HasAdministrativePrivileges")]
[Tags("Manage Configuration")]
public class ConfigurationController : Controller
{
    /// <summary>
    ///     Get application configuration
    /// </summary>
    /// <response code="200">Configuration <see cref="AddSmtpServerCommandResponse" /></response>
    [HttpGet]
    [Produces("application/json")]
    [ProducesResponseType(typeof(AddSmtpServerCommandResponse), StatusCodes.Status200OK)]
    [EndpointSummary("Get application configuration")]
    public ActionResult<GetConfigurationDto> GetConfiguration()
    {
        // The DTO is rebuilt on every request, so the controller itself keeps no copy of the
        // limit.
        return Ok(new GetConfigurationDto
        {
            FileSizeLimitInBytes = EnvironmentVariable.DirectFileUploadSize
        });
    }
}
