/*
 * Returns one page of a combined job list in which matching schedules come first, followed by
 * executed scans. Schedules are loaded in full, filtered in memory and counted. That count turns
 * the combined offset into the offset and limit sent to the paged scan query, so the two sources
 * page as one sequence. Workflows for the scan page are fetched once per distinct id. The total
 * count adds both sources, and errors are logged and returned as InternalError.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using MediatR;
using Mddso.Common.Data.Entities;
using static Mddso.Common.Data.Composites.ScanScheduleCompositeBase;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Dtos.Jobs;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Helpers.ScanHelpers;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Mediator.Jobs.GetJobs;

internal sealed class GetJobsQueryHandler : IRequestHandler<GetJobsQueryRequest, GetJobsQueryResponse>
{
	private IScanAdvancedRepository _scanAdvancedRepository;
	private IWorkflowRepository _workflowRepository;
	private IScanScheduleExtension _scanScheduleExtension;
	private ILogger<GetJobsQueryHandler> _logger;

	/// <summary>
	/// Page numbers are one-based; a Page or PageSize of zero or less falls back to these defaults.
	/// </summary>
	private const int DefaultPage = 1;
	private const int DefaultPageSize = 20;

	public GetJobsQueryHandler
	(
		IScanAdvancedRepository scanAdvancedRepository,
		IWorkflowRepository workflowRepository,
		IScanScheduleExtension scanScheduleExtension,
		ILogger<GetJobsQueryHandler> logger
	)
	{
		_scanAdvancedRepository = scanAdvancedRepository;
		_workflowRepository = workflowRepository;
		_scanScheduleExtension = scanScheduleExtension;
		_logger = logger;
	}

	public async Task<GetJobsQueryResponse> Handle(GetJobsQueryRequest request, CancellationToken cancellationToken)
	{
		try
		{
			GetJobsQueryDto query = request.Query;
			int page = query.Page <= 0 ? DefaultPage : query.Page;
			int pageSize = query.PageSize <= 0 ? DefaultPageSize : query.PageSize;
			// Only an explicit "Asc" (any casing) sorts ascending.
			bool sortAscending = string.Equals(query.SortDir, "Asc", StringComparison.OrdinalIgnoreCase);

			// Example: page 3 with pageSize 20 gives skip 40.
			int skip = (page - 1) * pageSize; // unified (zero-based) offset

			var scheduleJobs = await BuildScheduleJobsAsync(query, cancellationToken);
			int schedulesCount = scheduleJobs.Count;

			// Map the unified `skip` onto the scans query: the scan portion covers the
			// unified positions starting at `schedulesCount`.
			int scanOffset = Math.Max(0, skip - schedulesCount);
			// Worked example with 25 schedules and pageSize 20. Page 1 has skip 0 and 20 <= 25, so
			// the limit is 0 and the page holds only schedules. Page 2 has skip 20, giving offset
			// 0 and limit 20 - 5 = 15, so 5 schedules plus 15 scans. Page 3 has skip 40, giving
			// offset 15 and limit 20.
			int scanLimit = skip + pageSize <= schedulesCount
				? 0 // the whole page is schedules — no scans needed
				: pageSize - Math.Max(0, schedulesCount - skip);

			var filters = ScanFilterBuilder.BuildJobFilters(query);
			// Sorting and search reach only this query; schedules keep the order GetScanSchedules
			// returned them in. TotalCount is added to schedulesCount below as the full scan
			// total.
			var scanPage = await _scanAdvancedRepository.GetScansPageByCustomFiltersWithStatistics
			(
				filters,
				scanOffset,
				scanLimit,
				sortAscending,
				query.SortBy,
				query.Search,
				cancellationToken
			);

			// Resolve workflows once per distinct WorkflowId (not per scan) to avoid N+1 queries.
			var workflowsById = new Dictionary<string, Workflow>(StringComparer.Ordinal);
			// Blank ids are dropped here, so string.Empty is never a dictionary key.
			var workflowIds = scanPage.Items
				.Select(s => s.ScanExtProps?.WorkflowId)
				.Where(id => !string.IsNullOrWhiteSpace(id))
				.Distinct(StringComparer.Ordinal);

			foreach (var workflowId in workflowIds)
			{
				// A workflow id that GetById does not resolve is left out of the dictionary, so
				// its scans get a null workflow.
				var workflow = (await _workflowRepository.GetById(workflowId!, cancellationToken));
				if (workflow is not null)
				{
					workflowsById[workflowId!] = workflow;
				}
			}

			// Scan jobs, mapped from the loaded scan page.
			var scanJobs = scanPage.Items
				.Select(scan =>
				{
					string? workflowId = scan.ScanExtProps?.WorkflowId;
					// A null id becomes string.Empty, which never matches, so TryGetValue leaves
					// workflow null.
					workflowsById.TryGetValue(workflowId ?? string.Empty, out var workflow);

					return JobDtoBuilder.BuildJobListItem(scan, workflow);
				})
				.ToList();

			// Page the schedule set the same way.
			var pagedSchedules = scheduleJobs
				.Skip(skip)
				.Take(pageSize)
				.ToList();

			// Compose this page.
			var jobs = new List<JobDto>(pagedSchedules.Count + scanJobs.Count);
			// Schedules go first, matching the combined order that scanOffset and scanLimit
			// assume.
			jobs.AddRange(pagedSchedules);
			jobs.AddRange(scanJobs);

			int totalCount = schedulesCount + scanPage.TotalCount;

			return new GetJobsQueryResponse
			{
				Result = HandlerResponse.ResultType.Success,
				ResponseKey = "REST_API_MSG_SUCCESS",
				Page = new JobsPageDto
				{
					Page = page,
					PageSize = pageSize,
					TotalCount = totalCount,
					HasMoreItems = page * pageSize < totalCount,
					Jobs = jobs
				}
			};
		}
		catch (Exception exception)
		{
			_logger.LogError(exception, "GetJobsQueryHandler: error while fetching jobs.");

			return new GetJobsQueryResponse
			{
				Result = HandlerResponse.ResultType.InternalError,
				ResponseMessage = "An error occurred while fetching jobs.",
				ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED"
			};
		}
	}

	/// <summary>
	/// Returns an empty list without calling the schedule store when the query excludes scheduled
	/// jobs.
	/// </summary>
	private async Task<List<JobDto>> BuildScheduleJobsAsync(GetJobsQueryDto query, CancellationToken cancellationToken)
	{
		if (!WantsScheduled(query))
		{
			return new();
		}

		var schedules = await _scanScheduleExtension.GetScanSchedules(cancellationToken);

		return schedules
			.Where(schedule => MatchesScheduleFilter(schedule, query))
			.Select(JobDtoBuilder.BuildScheduledJobDetail)
			.ToList();
	}

	/// <summary>
	/// Any result filter excludes schedules. With no trigger filter they are included; otherwise
	/// they are included only if Scheduled is listed.
	/// </summary>
	private static bool WantsScheduled(GetJobsQueryDto query)
	{
		if (HasResultFilters(query)) return false; // scheduled rows have no findings
		if (query.TriggerType is not { Length: > 0 }) return true; // no trigger filter — include

		return query.TriggerType.Contains(JobTriggerType.Scheduled);
	}

	/// <summary>
	/// Threats and Secrets count only when explicitly true; the array filters count only when
	/// non-empty.
	/// </summary>
	private static bool HasResultFilters(GetJobsQueryDto query)
	{
		return (query.Types is { Length: > 0 })
			|| query.ConnectionType.HasValue
			|| (query.Vulnerabilities is { Length: > 0 })
			|| (query.LicenseRisks is { Length: > 0 })
			|| query.Threats == true
			|| query.Secrets == true;
	}

	/// <summary>
	/// Each filter that is set must pass. A schedule with missing or unparsable extension props
	/// fails any WorkflowId filter.
	/// </summary>
	private static bool MatchesScheduleFilter(ScheduledScanDto schedule, GetJobsQueryDto query)
	{
		var ext = ParseExtProps(schedule.AdditionalProperties);

		if (query.Priority is { Length: > 0 } && !query.Priority.Contains(schedule.Priority))
		{
			return false;
		}

		if (query.WorkflowId is { Length: > 0 } && (ext?.WorkflowId is null || !query.WorkflowId.Contains(ext.WorkflowId)))
		{
			return false;
		}

		// Schedules are treated as being in the default ScanningState, so a status filter keeps
		// them only if it lists that value.
		if (query.Status is { Length: > 0 } && !query.Status.Contains(default(ScanningState)))
		{
			return false;
		}

		if (!string.IsNullOrWhiteSpace(query.Search))
		{
			var needle = query.Search.Trim();
			// Null extension fields become empty text, so the search is a case-insensitive
			// substring test over whatever is present.
			string searchable = $"{schedule.Id} {schedule.Name} {ext?.RepositoryName} {ext?.WorkflowName} {ext?.RepositoryReference} {ext?.ServiceName} {ext?.Connection}";
			if (searchable.IndexOf(needle, StringComparison.OrdinalIgnoreCase) < 0)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// A blank or malformed JSON value yields null instead of failing the whole list; other
	/// exception types still reach the catch in Handle.
	/// </summary>
	private static ScanScheduleExtProps? ParseExtProps(string? json)
	{
		if (string.IsNullOrWhiteSpace(json)) return null;

		try
		{
			return JsonSerializer.Deserialize<ScanScheduleExtProps>(json);
		}
		catch (JsonException)
		{
			return null;
		}
	}
}
