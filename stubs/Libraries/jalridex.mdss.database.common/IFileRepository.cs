// Stand-in for the maker's database library (jalridex.mdss.database.common): read access to the "files" table.
// Implemented by Mddso.Common.Data.Repositories.FileRepository on CommonDbContext.
namespace jalridex.mdss.database.common;

/// <summary>
/// Reads single files of a scan.
/// </summary>
public interface IFileRepository
{
    /// <summary>
    /// The file with this id, or null when there is none.
    /// </summary>
    Task<File?> GetById(string id, CancellationToken cancellationToken = default);
}
