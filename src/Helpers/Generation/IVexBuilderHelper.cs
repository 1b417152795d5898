/*
 * Builds CycloneDX Bom reports and matching report file names, either from a repository id and
 * reference or from a scan id or file entity.
 */
using Jalridex.Mddso.Api.Models.Generation.VEX;
using File = jalridex.mdss.database.common.File;

namespace Jalridex.Mddso.Api.Helpers.Generation;

public interface IVexBuilderHelper
{
    public Task<Bom> CreateCycloneDxReport(string repoId, string reference);
    public Task<Bom> CreateCycloneDxReportByScanId(string scanId);
    public Task<string> CreateReportFileName(string repoId, string reference);
    public Task<string> CreateReportFileNameByScanId(File file, CancellationToken cancellationToken = default);
}
