/*
 * Exposes administrator-only HTTP endpoints that activate, remove and read product licenses and
 * report the deployment id. Each action follows the same path. It stops if the request was already
 * cancelled, reads the caller's user info from the controller, builds a command from the licensing
 * command factory and executes it, then turns the command's result enum into an HTTP status. The
 * activation, removal and read actions also write an audit entry before answering, at Information
 * level on success and Error otherwise. A result value that an action's switch does not list
 * becomes a 500 that still carries the result body.
 */
using System.ComponentModel.DataAnnotations;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using jalridex.mdss.core.infrastructure;
using Jalridex.Mddso.Api.Common.Attributes;
using Jalridex.Mddso.Api.Constants;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Factories.Interfaces.Licensing;
using Jalridex.Mddso.Api.Helpers;
using Jalridex.Mddso.Api.Models.Licensing;
using Mddso.Common.Logging;

namespace Jalridex.Mddso.Api.Controllers;

/// <summary>
/// Both routes are registered, so every action is reachable with or without the version segment,
/// e.g. api/Licenses/online as well as api/v1.0/Licenses/online. The class-level policy applies to
/// all actions here because none of them opts out.
/// </summary>
[ApiController]
[Produces("application/json")]
[ApiVersion("1.0")]
[Route("api/[controller]")]
[Route("api/v{version:apiVersion}/[controller]")]
[Authorize(Policy = "HasAdministrativePrivileges")]
[Tags("Manage Licenses")]
public class LicensesController : ControllerBase
{
    /// <summary>
    /// Supplies one command per action; the controller only calls Execute on it, passing user info
    /// and the token, and reads the returned Result.
    /// </summary>
    private readonly ILicensingCommandFactory _licensingCommandFactory;
    private readonly IAuditLogger _auditLogger;
    /// <summary>
    /// Used only by GetLicense, to mask the license data before it is returned.
    /// </summary>
    private readonly ILicenseHelper _licenseHelper;

    public LicensesController(
        ILicensingCommandFactory licensingCommandFactory,
        IAuditLogger auditLogger,
        ILicenseHelper licenseHelper)
    {
        _licensingCommandFactory = licensingCommandFactory;
        _auditLogger = auditLogger;
        _licenseHelper = licenseHelper;
    }

    [HttpPost("online")]
    [EndpointSummary("Activate a license online")]
    [ProducesResponseType(typeof(ActivationResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ActivationResultDto), StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<ActivationResultDto>> OnlineActivate([FromBody] OnlineActivationDto onlineActivationParameters, CancellationToken cancellationToken = default)
    {
        // Throws OperationCanceledException if the client has already gone, so neither the command
        // nor the audit log runs.
        cancellationToken.ThrowIfCancellationRequested();
        
        var userInfo = this.GetUserInfo();
        var result = await _licensingCommandFactory
            .OnlineActivationCommand(onlineActivationParameters)
            .Execute(userInfo, cancellationToken);
        
        // The audit entry is written after the command finishes and before the status is chosen,
        // so a result that later maps to 500 is still logged at Error. No detail message is
        // passed.
        await _auditLogger.Log(result.Result == ActivationResultDto.ResultType.Success ? LogLevel.Information : LogLevel.Error,
            CustomLogs.LicenseActivationWeb, this.GetAuditUser(), null, cancellationToken);
        
        // Success gives 200 and FailedToActivate gives 400; any other value gives 500. All three
        // return the same ActivationResultDto as the body.
        return result.Result switch
        {
            ActivationResultDto.ResultType.Success => Ok(result),
            ActivationResultDto.ResultType.FailedToActivate => BadRequest(result),
            _ => StatusCode(StatusCodes.Status500InternalServerError, result)
        };
    }

    /// <summary>
    /// Takes the activation data as a multipart form. RequestSizeLimit caps the body at 7014 bytes,
    /// so the server refuses larger uploads before this action runs. With [Required] and
    /// [ApiController], a missing form model fails validation and returns a 400 automatically.
    /// </summary>
    [HttpPost("offline")]
    [EndpointSummary("Activate a license offline")]
    [Consumes("multipart/form-data")]
    [ProducesResponseType(typeof(ActivationResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ActivationResultDto), StatusCodes.Status400BadRequest)]
    [RequestSizeLimit(7014)]
    public async Task<ActionResult<ActivationResultDto>> OfflineActivate([FromForm][Required] OfflineActivationDto offlineActivationParameters, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var userInfo = this.GetUserInfo();
        var result = await _licensingCommandFactory.OfflineActivationCommand(offlineActivationParameters).Execute(userInfo, cancellationToken);
        // Same audit pattern as online activation, but under the form activation event so the two
        // paths can be told apart.
        await _auditLogger.Log(result.Result == ActivationResultDto.ResultType.Success ? LogLevel.Information : LogLevel.Error, CustomLogs.LicenseActivationForm, this.GetAuditUser(), null, cancellationToken);
        
        return result.Result switch
        {
            ActivationResultDto.ResultType.Success => Ok(result),
            ActivationResultDto.ResultType.FailedToActivate => BadRequest(result),
            _ => StatusCode(StatusCodes.Status500InternalServerError, result)
        };
    }

    /// <summary>
    /// DELETE on the controller root takes no parameters; only the caller's user info is handed to
    /// the deactivation command.
    /// </summary>
    [HttpDelete]
    [EndpointSummary("Remove licenses")]
    [ProducesResponseType(typeof(DeactivationResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(DeactivationResultDto), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(DeactivationResultDto), StatusCodes.Status404NotFound)]
    public async Task<ActionResult<DeactivationResultDto>> DeactivateLicense(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var userInfo = this.GetUserInfo();
        var result = await _licensingCommandFactory.DeactivationCommand().Execute(userInfo, cancellationToken);
        
        await _auditLogger.Log(result.Result == DeactivationResultDto.ResultType.Success ? LogLevel.Information : LogLevel.Error,
            CustomLogs.LicenseDeactivation, this.GetAuditUser(), null, cancellationToken);
        
        // Both failure kinds, including a malformed deployment id, give 400. NotFound gives 404
        // and any unlisted value gives 500, each with the result as body.
        return result.Result switch
        {
            DeactivationResultDto.ResultType.Success => Ok(result),
            DeactivationResultDto.ResultType.FailedToDeactivate or DeactivationResultDto.ResultType.FailedToDeactivateDeploymentIdMalformed => BadRequest(result),
            DeactivationResultDto.ResultType.NotFound => NotFound(result),
            _ => StatusCode(StatusCodes.Status500InternalServerError, result)
        };
    }

    [HttpGet]
    [EndpointSummary("Get licenses")]
    [ProducesResponseType(typeof(GetLicenseResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(GetLicenseResultDto), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<GetLicenseResultDto>> GetLicense(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var userInfo = this.GetUserInfo();
        var result = await _licensingCommandFactory.GetLicenseCommand().Execute(userInfo, cancellationToken);
        
        // This is the only action that passes the result's ResponseMessage as audit detail instead
        // of null.
        await _auditLogger.Log(result.Result == GetLicenseResultDto.ResultType.Success ? LogLevel.Information : LogLevel.Error,
            CustomLogs.LicenseActivationWeb, this.GetAuditUser(), result.ResponseMessage, cancellationToken);
        
        // On Success the result goes through MaskLicense before it is serialized. NotFound returns
        // an empty 404 with no body.
        return result.Result switch
        {
            GetLicenseResultDto.ResultType.Success => Ok(_licenseHelper.MaskLicense(result)),
            GetLicenseResultDto.ResultType.Error => BadRequest(result),
            GetLicenseResultDto.ResultType.NotFound => NotFound(),
            _ => StatusCode(StatusCodes.Status500InternalServerError, result)
        };
    }

    [HttpGet("current-deployment-id")]
    [EndpointSummary("Get current deployment Id for offline license activation")]
    [ProducesResponseType(typeof(GetCurrentDeploymentIdResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(GetCurrentDeploymentIdResultDto), StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<GetCurrentDeploymentIdResultDto>> GetCurrentDeploymentId(CancellationToken cancellationToken = default)
    {
        // No audit entry is written for this read.
        cancellationToken.ThrowIfCancellationRequested();
        
        var userInfo = this.GetUserInfo();
        var result = await _licensingCommandFactory.GetCurrentDeploymentIdCommand().Execute(userInfo, cancellationToken);
        
        // Property patterns do not match null, so a null result falls to the discard arm and
        // returns 500 with a null body.
        return result switch
        {
            { Result: GetCurrentDeploymentIdResultDto.ResultType.Success } => Ok(result),
            { Result: GetCurrentDeploymentIdResultDto.ResultType.Error } => BadRequest(result),
            _ => StatusCode(StatusCodes.Status500InternalServerError, result)
        };
    }
}
