/*
 * Exposes HTTP endpoints that list, add, update and delete external loggers, each turning the call
 * into a mediator message and passing the handler's result to ReturnStatusCodesForHandlerResponse
 * for the HTTP status. All three write actions build the same ModifyExternalLoggerCommandRequest
 * and differ only in OperationType and the fields they fill in, so one handler serves every
 * change. Each change also carries the caller's UserInfo, taken from the current request.
 */
using System.Security.Claims;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using jalridex.mdss.core.infrastructure;
using Jalridex.Mddso.Api.Dtos.ExternalLoggers;
using Jalridex.Mddso.Api.EventBus.Events.ExternalLoggers;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Mediator;
using Jalridex.Mddso.Api.Mediator.ExternalLoggers.Enumerate;
using Jalridex.Mddso.Api.Mediator.ExternalLoggers.Modify;

namespace Jalridex.Mddso.Api.Controllers;

/// <summary>
/// Both class-level Authorize policies apply together, so every action needs administrative
/// privileges and an active license. The two routes expose the same actions with and without an API
/// version segment.
/// </summary>
[ApiController]
[Produces("application/json")]
[Route("api/[controller]")]
[Route("api/v{version:apiVersion}/[controller]")]
[Authorize(Policy = "HasAdministrativePrivileges")]
[Authorize(Policy = "HasActiveLicense")]
[Tags("Manage External Loggers")]
public sealed class ExternalLoggerController(IMediator mediator) : ControllerBase
{
    [HttpGet]
    [EndpointSummary("Get all external loggers")]
    public async Task<ActionResult> GetExternalLoggers()
    {
        // The enumerate query carries no filters or paging, so this returns whatever the handler
        // lists in full.
        var rslt = await mediator.Send(new EnumerateExternalLoggersQuery());
        return this.ReturnStatusCodesForHandlerResponse(rslt);
    }

    [HttpPost]
    [EndpointSummary("Add an external logger")]
    public async Task<ActionResult> AddExternalLogger(AddExternalLoggerDto addExternalLoggerDto)
    {
        // The logger type is fixed to SyslogUdp and new loggers always start enabled; the body
        // supplies only the (syslog UDP) connection settings.
        var request = new ModifyExternalLoggerCommandRequest
        {
            LoggerType = ExternalLoggerTypeDto.SyslogUdp,
            ConnectionSettings = addExternalLoggerDto.ConnectionSettings,
            OperationType = ExternalLoggerOperationType.Add,
            UserInfo = this.GetUserInfo(),
            IsEnabled = true
        };

        var rslt = await mediator.Send(request);
        return this.ReturnStatusCodesForHandlerResponse(rslt);
    }

    [HttpPut("{id}")]
    [EndpointSummary("Update an external logger")]
    public async Task<ActionResult> UpdateExternalLogger(
        string id,
        [FromBody] UpdateExternalLoggerDto updateExternalLoggerDto)
    {
        // Update sets the same SyslogUdp type and IsEnabled = true as Add, so an update also
        // leaves the logger enabled.
        var request = new ModifyExternalLoggerCommandRequest
        {
            Id = id,
            OperationType = ExternalLoggerOperationType.Update,
            LoggerType = ExternalLoggerTypeDto.SyslogUdp,
            IsEnabled = true,
            UserInfo = this.GetUserInfo(),
            ConnectionSettings = updateExternalLoggerDto.ConnectionSettings
        };

        var rslt = await mediator.Send(request);
        return this.ReturnStatusCodesForHandlerResponse(rslt);
    }

    [HttpDelete("{id}")]
    [EndpointSummary("Delete an external logger")]
    public async Task<ActionResult> DeleteExternalLogger(
        string id)
    {
        // Delete sends only the id, the type and the caller; ConnectionSettings and IsEnabled are
        // left at their defaults.
        var request = new ModifyExternalLoggerCommandRequest
        {
            Id = id,
            LoggerType = ExternalLoggerTypeDto.SyslogUdp,
            OperationType = ExternalLoggerOperationType.Delete,
            UserInfo = this.GetUserInfo()
        };

        var rslt = await mediator.Send(request);
        return this.ReturnStatusCodesForHandlerResponse(rslt);
    }
}
