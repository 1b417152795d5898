using Jalridex.Mddso.Api.Factories.Interfaces.UserQueries;
using Jalridex.Mddso.Api.Queries.Classes;

namespace Jalridex.Mddso.Api.Factories.Classes;

/// <summary>
/// Builds user queries, taking their repository from the container the factory was resolved from.
/// </summary>
internal sealed class UserQueryFactory : IUserQueryFactory
{
    private readonly IServiceProvider serviceProvider;

    public UserQueryFactory(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
    }

    /// <inheritdoc/>
    public IGetUserQuery CreateGetUserQuery()
        => ActivatorUtilities.CreateInstance<GetUserQuery>(serviceProvider);
}
