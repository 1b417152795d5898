/*
 * Turns workflow entities into WorkflowDto records, adding the count of enabled technologies and
 * the scan pool name, both fetched per workflow through the mediator and the scan configuration
 * helper.
 */
using Jalridex.Mddso.Api.Dtos.Workflow;
using Mddso.Common.Data.Entities;
using MediatR;
using Jalridex.Mddso.Api.Helpers.ScanHelpers;
using Jalridex.Mddso.Api.Mediator.Workflows.GetWorkflowTechnologies;
using Jalridex.Mddso.Api.Services.Interfaces;

namespace Jalridex.Mddso.Api.Services.Classes;

public class WorkflowDtoBuilder(IMediator mediator, IScanConfigurationHelper scanConfigurationHelper) : IWorkflowDtoBuilder
{
    private readonly IMediator _mediator = mediator;

    private readonly IScanConfigurationHelper _scanConfigurationHelper = scanConfigurationHelper;

    public async Task<WorkflowDto> Build(Workflow workflow, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var getWorkflowTechnologiesResponse = await _mediator.Send(new GetWorkflowTechnologiesQuery { WorkflowId = workflow.Id }, cancellationToken);
        // A response without technologies gives a security value of 0.
        var securityPolicy = getWorkflowTechnologiesResponse.Technologies?.EnabledCount ?? 0;

        var singleScanConfigurationResponse = await _scanConfigurationHelper.PublishGetSingleScanConfigurationByIdAsync(workflow.ScanConfigurationId, cancellationToken);
        // A missing scan configuration leaves ScanPool null.
        var scanPoolName = singleScanConfigurationResponse.ScanConfiguration?.ScanPool.Name;

        var workflowDto = workflow.ToWorkflowDto() with { Security = securityPolicy, ScanPool = scanPoolName };

        return workflowDto;
    }

    public async Task<IEnumerable<WorkflowDto>> Build(IEnumerable<Workflow> workflows, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // All builds start at once and run concurrently. Results keep the input order, an empty
        // input gives an empty result, and if any build fails the await throws once every build
        // has finished.
        var buildTasks = workflows.Select(workflow => Build(workflow, cancellationToken));
        var buildResults = await Task.WhenAll(buildTasks);

        return buildResults;
    }
}
