/*
 * Serves two admin-only GET endpoints that return dashboard data. Each action copies its
 * query-string values into a MediatR query, sends it with the request's cancellation token, and
 * passes the handler's response to ReturnStatusCodesForHandlerResponse, naming the property to
 * return as the body. Both routes reach the same actions, with or without a version segment such
 * as api/v1.0/Dashboard.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Mddso.Core.Common.Dtos;

using MediatR;
using Jalridex.Mddso.Api.Mediator;
using Jalridex.Mddso.Api.Mediator.Dashboard;
using Jalridex.Mddso.Api.Mediator.Scans.TopRisky;


namespace Jalridex.Mddso.Api.Controllers
{
    /// <summary>
    /// A request that does not satisfy this policy is rejected before any action runs.
    /// </summary>
    [Authorize(Policy = "HasAdministrativePrivileges")]
    [ApiController]
    [Produces("application/json")]
    [ApiVersion("1.0")]
    [Route("api/[controller]")]
    [Route("api/v{version:apiVersion}/[controller]")]
    [Tags("Manage Dashboard")]
    public class DashboardController : ControllerBase
    {
        /// <summary>
        /// The controller's only dependency: every request is handed to it rather than handled
        /// here.
        /// </summary>
        private IMediator _mediator;
        public DashboardController(IMediator mediator) => this._mediator = mediator;


        [HttpGet]
        [ProducesResponseType(typeof(DashboardResponse), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [EndpointSummary("Get the dashboard summary and trends time-series")]
        public async Task<ActionResult<DashboardResponse>> GetDashboard(
            [FromQuery(Name = "connection_id")] Guid? connectionId,
            [FromQuery(Name = "window")] string window,
            [FromQuery(Name = "timezone")] string timezone,
            CancellationToken cancellationToken = default)
        {
            // A request that was already aborted throws here and never sends its query.
            cancellationToken.ThrowIfCancellationRequested();
            // connection_id may be absent and is passed on as null; window and timezone are passed
            // on as raw strings without checks here.
            var response = await _mediator.Send(new GetDashboardQuery()
            {
                ConnectionId = connectionId,
                Window = window,
                TimeZoneId = timezone
            }, cancellationToken);
            // The lambda picks Dashboard as the body to return from the handler's response.
            return this.ReturnStatusCodesForHandlerResponse(response, r => r.Dashboard);
        }

        [HttpGet("top-risky")]        
        [ProducesResponseType(typeof(IEnumerable<TopRiskyRepositoryDto>), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [EndpointSummary("Get top-risky repositories across all connections")]
        public async Task<ActionResult<IEnumerable<TopRiskyRepositoryDto>>> GetTopRiskyRepositories(
            [FromQuery(Name = "window")] string window,
            [FromQuery] int? count = null,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A missing count is passed on as null, so no default is chosen here.
            var response = await _mediator.Send(new GetTopRiskyRepositoriesQuery
            {
                Window = window,
                Count = count
            }, cancellationToken);
            return this.ReturnStatusCodesForHandlerResponse(response, r => r.TopRiskyRepositories);
        }

    }

}
