using Jalridex.Mddso.Api.Dtos.Jobs;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Helpers.Jobs;

/// <summary>
/// Interface for resolving job scan references based on the selection mode.
/// </summary>
public interface IJobReferenceResolver
{
    /// <summary>
    /// Resolves the references to use for a job operation based on the selection mode.
    /// </summary>
    /// <param name="mode">The selection mode.</param>
    /// <param name="explicitReferences">The explicit references (when mode is ExplicitList).</param>
    /// <param name="storage">The repository storage (required for AllReferences mode).</param>
    /// <param name="repositoryId">The repository ID (required for AllReferences mode).</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A list of references to operate on.</returns>
    Task<IReadOnlyList<string>> ResolveAsync(
        ReferenceSelectionMode mode,
        IReadOnlyList<string> explicitReferences,
        NewStorage storage,
        string repositoryId,
        CancellationToken cancellationToken);
}
