using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using MediatR;
using Polly;
using Polly.Retry;

namespace Jalridex.Mddso.Api.Mediator.Statistics
{
    /// <summary>
    /// Handles package statistics updates with retry logic to handle concurrency issues.
    ///
    /// IMPORTANT: This handler should ONLY update package statistics and NOT affect scan status.
    ///
    /// If a statistics entry doesn't exist yet, it is created with the package counts;
    /// the remaining fields are populated when the scan statistics orchestration runs.
    /// </summary>
    public class UpdatePackageStatisticsCommandHandler(
        IScanStatisticsRepository statisticsRepository,
        ILogger<UpdatePackageStatisticsCommandHandler> logger) : IRequestHandler<UpdatePackageStatisticsCommand, UpdatePackageStatisticsResponse>
    {
        private IScanStatisticsRepository _statisticsRepository = statisticsRepository;

        private ILogger<UpdatePackageStatisticsCommandHandler> _logger = logger;
        /// <summary>
        /// Bounds the retries; with linear backoff the waits add up to 1+2+...+10 = 55 seconds
        /// before the last attempt.
        /// </summary>
        private const int MaxRetryAttempts = 10;

        /// <summary>
        /// Creates a retry policy that handles concurrency exceptions on operations
        /// </summary>
        /// <param name="request">The command to execute with retry logic</param>
        /// <returns>Async retry policy with resilience handling</returns>
        private AsyncRetryPolicy<bool> CreateRetryPolicy(UpdatePackageStatisticsCommand request, CancellationTokenSource cancellationTokenSource)
        {
            // Retries on concurrency clashes, on other update failures, and when the operation
            // returns false. The wait grows linearly: attempt n waits n seconds.
            return Policy.Handle<DbUpdateConcurrencyException>()
            .Or<DbUpdateException>()
            .OrResult<bool>(result => result == false)
            .WaitAndRetryAsync(MaxRetryAttempts, retryAttempt => TimeSpan.FromSeconds(retryAttempt),
                async (delegateResult, timeSpan, retryCount, context) =>
                {
                    // Only a concurrency clash triggers the check against the stored row. Other
                    // failures retry without looking at the database.
                    if (delegateResult.Exception is DbUpdateConcurrencyException)
                    {
                        var existingStatistic = await _statisticsRepository.GetById(request.ScanId, cancellationTokenSource.Token);

                        // If the stored count is already at least as large as this request's
                        // count, retrying would overwrite equal or newer data. Cancelling the
                        // linked source stops the policy. A null row makes the comparison false,
                        // so the retries continue.
                        if (existingStatistic?.TotalPackages >= request.TotalPackages)
                        {
                            _logger.LogWarning(
                                "Stopping retry for Scan ID {ScanId} because database TotalPackages ({DbTotalPackages}) is greater than request TotalPackages ({RequestTotalPackages}).",
                                request.ScanId,
                                existingStatistic.TotalPackages,
                                request.TotalPackages);
                            cancellationTokenSource.Cancel();
                        }
                    }
                });
        }

        /// <summary>
        /// Handles the command to update package statistics with retry logic.
        /// This handler ONLY updates package statistics and does NOT affect scan status.
        ///
        /// Key behaviors:
        /// - Updates existing statistics entries with package counts
        /// - If statistics entry doesn't exist, creates one with the package counts
        /// - Maintains retry logic for concurrency conflicts
        /// </summary>
        /// <param name="request">The command containing package statistics data</param>
        /// <param name="cancellationToken">Cancellation token for the operation</param>
        /// <returns>Response indicating success or failure of the operation</returns>
        public async Task<UpdatePackageStatisticsResponse> Handle(UpdatePackageStatisticsCommand request,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            _logger.LogInformation("Updating package statistics for Scan ID: {ScanId}", request.ScanId);

            // A linked source lets the retry callback stop the policy without cancelling the
            // caller's token. The catch below relies on that difference to tell the two apart.
            var policyCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            var policy = CreateRetryPolicy(request, policyCancellationTokenSource);

            try
            {
                var saved = await policy.ExecuteAsync(async (CancellationToken token) =>
                {
                    // The read and the create use the caller's token, but the update uses the
                    // policy token. Only the update and the waits between retries react to the
                    // policy's own cancellation.
                    var existingStatistic = await _statisticsRepository.GetById(request.ScanId, cancellationToken);

                    if (existingStatistic == null)
                    {
                        _logger.LogInformation(
                            "No statistics row for Scan ID {ScanId}; creating one with package counts. Other fields will be populated by GenerateStatisticsHandler when stats orchestration runs.",
                            request.ScanId);

                        var newStatistic = new ScanStatistics
                        {
                            Id = request.ScanId,
                            TotalPackages = request.TotalPackages,
                            PackagesWithVulnerabilities = request.PackagesWithVulnerabilities,
                            AllowedLicenses = request.AllowedLicenses,
                            BlockedLicenses = request.BlockedLicenses,
                        };

                        // A null result from Create counts as false, and a false result triggers
                        // another retry.
                        return await _statisticsRepository.Create(newStatistic, cancellationToken) != null;
                    }

                    existingStatistic.TotalPackages = request.TotalPackages;
                    existingStatistic.PackagesWithVulnerabilities = request.PackagesWithVulnerabilities;
                    existingStatistic.AllowedLicenses = request.AllowedLicenses;
                    existingStatistic.BlockedLicenses = request.BlockedLicenses;
                    // A false result from Update is retried like an exception.
                    return await _statisticsRepository.Update(existingStatistic, policyCancellationTokenSource.Token);
                }, policyCancellationTokenSource.Token);

                if (!saved)
                {
                    _logger.LogError("Package statistics were not saved for Scan ID: {ScanId}", request.ScanId);
                    return new UpdatePackageStatisticsResponse { Result = HandlerResponse.ResultType.Error };
                }
            }
            catch (OperationCanceledException) when (policyCancellationTokenSource.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
            {
                // This is expected when we cancel the retry policy due to higher values in database
                _logger.LogInformation("Retry operation was cancelled as expected for Scan ID: {ScanId}", request.ScanId);
                // Don't rethrow - this is intentional cancellation
            }

            // This line is also reached after an intentional cancellation, so success is reported
            // even when nothing was written.
            _logger.LogInformation("Successfully updated package statistics for Scan ID: {ScanId}", request.ScanId);

            return new UpdatePackageStatisticsResponse { Result = HandlerResponse.ResultType.Success };
        }
    }
}
