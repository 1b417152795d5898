/*
 * Turns a stored scan composite into the flat shape returned for a real-time scan, throwing
 * instead of producing an object with a missing repository id, repository name or workflow id.
 */
using Mddso.Common.Data.Composites;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Dtos.RTP
{
    public class RealTimeScanDto
    {
        public required string ScanId { get; init; }
        public required string RepositoryId { get; init; }
        public required string RepositoryName { get; init; }
        public required ScanningState ScanningState { get; init; }
        public required string WorkflowId { get; init; }

        public static RealTimeScanDto MapScan(ScanCompositeBase.ScanComposite scan)
        {
            // A null ScanExtProps makes the RepositoryId line throw first, so the unguarded
            // ScanExtProps access on the next line only runs on a non-null value; ScanId and
            // ScanningState are copied without checks.
            return new RealTimeScanDto
            {
                RepositoryId = scan.ScanExtProps?.RepositoryId ?? throw new Exception("Error, RepositoryId is invalid!"),
                RepositoryName = scan.ScanExtProps.RepositoryName ?? throw new Exception("Error, RepositoryName is invalid!"),
                WorkflowId = scan.WorkflowId ?? throw new Exception("Error, WorkflowId is invalid!"),
                ScanId = scan.Id,
                ScanningState = scan.ScanningState
            };
        }
    }
}
