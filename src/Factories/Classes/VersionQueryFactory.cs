using Jalridex.Mddso.Api.Factories.Interfaces;
using Jalridex.Mddso.Api.Queries.Classes;
using Jalridex.Mddso.Api.Queries.Interfaces;

namespace Jalridex.Mddso.Api.Factories.Classes;

/// <summary>
/// Builds version queries, taking their services from the container the factory was resolved from.
/// </summary>
internal sealed class VersionQueryFactory : IVersionQueryFactory
{
    private readonly IServiceProvider serviceProvider;

    public VersionQueryFactory(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
    }

    /// <inheritdoc/>
    public IGetBuildVersionDtoQuery GetBuildVersionDtoQuery()
        => ActivatorUtilities.CreateInstance<GetBuildVersionDtoQuery>(serviceProvider);
}
