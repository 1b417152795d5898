/*
 * Resolves one job by id, looking first among executed scans and then among scheduled scans. The
 * scan lookup runs a LinqKit predicate on the id; if the scan carries a non-blank workflow id,
 * that workflow is loaded and handed to the DTO builder. When no scan matches, the schedule lookup
 * runs; when neither matches, the response is NotFound. Any exception is logged with the job id
 * and returned as InternalError instead of propagating.
 */
using Microsoft.Extensions.Logging;
using MediatR;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Projections;
using Mddso.Common.Data.Repositories;
using LinqKit;
using Jalridex.Mddso.Api.Dtos.Jobs;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Helpers.ScanHelpers;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Mediator.Jobs.GetJobById;

internal sealed class GetJobByIdQueryHandler : IRequestHandler<GetJobByIdQueryRequest, GetJobByIdQueryResponse>
{
	private IScanAdvancedRepository _scanAdvancedRepository;
	private IWorkflowRepository _workflowRepository;
	private IScanScheduleExtension _scanScheduleExtension;
	private ILogger<GetJobByIdQueryHandler> _logger;

	public GetJobByIdQueryHandler
	(
		IScanAdvancedRepository scanAdvancedRepository,
		IWorkflowRepository workflowRepository,
		IScanScheduleExtension scanScheduleExtension,
		ILogger<GetJobByIdQueryHandler> logger
	)
	{
		_scanAdvancedRepository = scanAdvancedRepository;
		_workflowRepository = workflowRepository;
		_scanScheduleExtension = scanScheduleExtension;
		_logger = logger;
	}

	public async Task<GetJobByIdQueryResponse> Handle(GetJobByIdQueryRequest request, CancellationToken cancellationToken)
	{
		try
		{
			// The repository returns a collection, so FirstOrDefault keeps only the first row if
			// more than one scan has this id.
			var scan = (await _scanAdvancedRepository.GetScansByCustomFiltersWithStatistics(PredicateBuilder.New<ScanCompositeProjectionSql>(s => s.Id == request.JobId), cancellationToken))
				.FirstOrDefault();

			if (scan is not null)
			{
				Workflow? workflow = null;
				// The null-conditional covers both a missing ScanExtProps and a blank id; GetById
				// may also yield null, and BuildJobDetail then receives a null workflow.
				if (!string.IsNullOrWhiteSpace(scan.ScanExtProps?.WorkflowId))
				{
					workflow = await _workflowRepository.GetById(scan.ScanExtProps.WorkflowId, cancellationToken);
				}

				return new GetJobByIdQueryResponse
				{
					Result = HandlerResponse.ResultType.Success,
					ResponseKey = "REST_API_MSG_SUCCESS",
					Job = JobDtoBuilder.BuildJobDetail(scan, workflow)
				};
			}

			// Reached only when no scan matched, so a scan wins over a schedule that has the same
			// id.
			var schedule = await _scanScheduleExtension.GetScheduledScanById(request.JobId, cancellationToken);
			if (schedule is not null)
			{
				return new GetJobByIdQueryResponse
				{
					Result = HandlerResponse.ResultType.Success,
					ResponseKey = "REST_API_MSG_SUCCESS",
					Job = JobDtoBuilder.BuildScheduledJobDetail(schedule)
				};
			}

			return new GetJobByIdQueryResponse
			{
				Result = HandlerResponse.ResultType.NotFound,
				ResponseMessage = $"Job '{request.JobId}' not found.",
				ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED"
			};
		}
		catch (Exception exception)
		{
			// Because the catch takes every Exception, a cancelled token also ends up as
			// InternalError.
			_logger.LogError(exception, "GetJobByIdQueryHandler: error while fetching job {JobId}.", request.JobId);

			return new GetJobByIdQueryResponse
			{
				Result = HandlerResponse.ResultType.InternalError,
				ResponseMessage = "An error occurred while fetching the job.",
				ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED"
			};
		}
	}
}
