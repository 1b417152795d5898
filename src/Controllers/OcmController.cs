/*
 * Lets administrators enroll this deployment with central management, remove that enrollment and
 * read the current configuration. Enrolling first queries the build version. It then hands the
 * registration code, server API, version and caller identity to the enrollment pipeline. Removal
 * sends an empty request to the un-enrollment pipeline, while reading goes through the mediator
 * and is open to anonymous callers. Every action returns through ObjectResultHelper, which is
 * given the response and the name of the request type.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MediatR;
using Jalridex.Mddso.Api.Common.Attributes;
using Jalridex.Mddso.Api.Constants;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Factories.Interfaces;
using Jalridex.Mddso.Api.Helpers;
using Jalridex.Mddso.Api.Mediator.Ocm.EnrollmentPipeline;
using Jalridex.Mddso.Api.Mediator.Ocm.GetOcm;
using Jalridex.Mddso.Api.Mediator.Ocm.UnEnrollmentPipeline;
using Jalridex.Mddso.Api.Middlewares;
using Jalridex.Mddso.Api.Models.Ocm;

namespace Jalridex.Mddso.Api.Controllers;

/// <summary>
///     Enrollment interface for ocm
/// </summary>
[ApiController]
[Produces("application/json")]
[ApiVersion("1.0")]
[Route("api/[controller]")]
[Route("api/v{version:apiVersion}/[controller]")]
[Authorize(Policy = "HasAdministrativePrivileges")]
[Tags("Manage JALRIDEX Central Management (OCM)")]
public class OcmController : ControllerBase
{
    /// <summary>
    /// The mediator is used only for the read query. The two pipelines are called directly through
    /// their own Handle methods.
    /// </summary>
    private readonly IMediator _mediator;
    private readonly IEnrollmentPipeline _enrollmentPipeline;
    private readonly IUnEnrollmentPipeline _unEnrollmentPipeline;
    private readonly IVersionQueryFactory _versionQueryFactory;
    public OcmController(
        IMediator mediator,
        IEnrollmentPipeline enrollmentPipeline,
        IUnEnrollmentPipeline unEnrollmentPipeline,
        IVersionQueryFactory versionQueryFactory)
    {
        _mediator = mediator;
        _enrollmentPipeline = enrollmentPipeline;
        _unEnrollmentPipeline = unEnrollmentPipeline;
        _versionQueryFactory = versionQueryFactory;
    }

    [EndpointSummary("Update an OCM instance")]
    [HttpPut]
    public async Task<ActionResult<EnrollmentPipelineCommandResponse>> Enroll([FromBody] EnrollParameters enrollParameters, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var userInfo = this.GetUserInfo();
        // The version query runs before the pipeline, so the request can carry the build version
        // next to the registration code.
        var buildVersionDto = await _versionQueryFactory.GetBuildVersionDtoQuery().Execute(cancellationToken);
        // The caller's info is copied into the event-bus UserInfo type, and only UserId and
        // UserName carry over.
        var response = await _enrollmentPipeline.Handle(new EnrollmentPipelineCommandRequest
        {
            RegCode = enrollParameters.RegCode,
            ServerApi = enrollParameters.ServerApi,
            MdsscVersion = buildVersionDto.Version,
            UserInfo = new jalridex.mdss.eventbus.common.UserInfo()
                { UserId = userInfo.UserId, UserName = userInfo.UserName }
        }, cancellationToken);

        return ObjectResultHelper.GetObjectResult(response, nameof(EnrollmentPipelineCommandRequest));
    }

    [HttpDelete]
    [EndpointSummary("Delete an OCM instance")]
    public async Task<ActionResult<UnEnrollmentPipelineCommandResponse>> UnEnroll(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        // Unlike Enroll, this request attaches no user info.
        var response = await _unEnrollmentPipeline.Handle(new UnEnrollmentPipelineCommandRequest(), cancellationToken);
        
        return ObjectResultHelper.GetObjectResult(response, nameof(UnEnrollmentPipelineCommandRequest));

    }

    /// <summary>
    /// AllowAnonymous overrides the class-level policy, so callers without credentials can read the
    /// configuration.
    /// </summary>
    [HttpGet]
    [AllowAnonymous]
    [EndpointSummary("Get an OCM instance")]
    public async Task<ActionResult<GetOcmQueryResponse>> GetOcmConfiguration(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var response = await _mediator.Send(new GetOcmQueryRequest(), cancellationToken);
        
        return ObjectResultHelper.GetObjectResult(response, nameof(GetOcmQueryRequest));
    }
}
