/*
 * Drives onboarding for administrators: reading its state, accepting the EULA and marking it
 * complete. Each action sends a parameterless request through MediatR, so whatever state they read
 * or change is handled by the request handlers. Each passes the response and the request type's
 * name to ObjectResultHelper. This controller enforces no order between the calls, such as
 * accepting the EULA before completing.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MediatR;
using Jalridex.Mddso.Api.Common.Attributes;
using Jalridex.Mddso.Api.Constants;
using Jalridex.Mddso.Api.Helpers;
using Jalridex.Mddso.Api.Mediator.Onboarding.AgreeEula;
using Jalridex.Mddso.Api.Mediator.Onboarding.CompleteOnboarding;
using Jalridex.Mddso.Api.Mediator.Onboarding.GetOnboarding;

namespace Jalridex.Mddso.Api.Controllers;

[ApiController]
[Produces("application/json")]
[ApiVersion("1.0")]
[Route("api/[controller]")]
[Route("api/v{version:apiVersion}/[controller]")]
[Authorize(Policy = "HasAdministrativePrivileges")]
[Tags("Manage Onboarding")]
public class OnboardingController : ControllerBase
{
    /// <summary>
    /// This is the only dependency, and every action sends its request through it.
    /// </summary>
    private readonly IMediator _mediator;
    
    public OnboardingController(IMediator mediator)
    {
        _mediator = mediator;
    }

    [HttpGet]
    [EndpointSummary("Get onboarding")]
    public async Task<ActionResult<GetOnboardingQueryResponse>> GetOnboardingConfig(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var response = await _mediator.Send(new GetOnboardingQueryRequest(), cancellationToken);
        
        return ObjectResultHelper.GetObjectResult(response, nameof(GetOnboardingQueryRequest));
    }
    
    /// <summary>
    /// Reads no body and declares no typed response, unlike the GET action.
    /// </summary>
    [HttpPost("complete")]
    [EndpointSummary("Complete onboarding")]
    public async Task<ActionResult> CompleteOnboardingConfig(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var response = await _mediator.Send(new CompleteOnboardingCommandRequest(), cancellationToken);
        
        return ObjectResultHelper.GetObjectResult(response, nameof(CompleteOnboardingCommandRequest));
    }
    
    /// <summary>
    /// Like completion, this takes no input; the request carries no user info or EULA details.
    /// </summary>
    [HttpPost("accept-eula")]
    [EndpointSummary("Agree to onboarding EULA")]
    public async Task<ActionResult> AgreeEulaOnboarding(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var response = await _mediator.Send(new AgreeEulaCommandRequest(), cancellationToken);
        
        return ObjectResultHelper.GetObjectResult(response, nameof(AgreeEulaCommandRequest));
    }
}
