/*
 * Looks up a user by id or by email through the user repository and returns null when nothing
 * matches. Each method checks for cancellation before querying. A found record comes back as a new
 * copy, made by a with-expression that keeps every property.
 */
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Repositories;

namespace Jalridex.Mddso.Api.Queries.Classes;

internal sealed class GetUserQuery : IGetUserQuery
{
    private IUserRepository usersRepository;

    public GetUserQuery(IUserRepository usersRepository)
    {
        this.usersRepository = usersRepository;
    }

    public async Task<UserComposite?> GetUserById(string userId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        UserComposite? user = await usersRepository.GetById(userId, cancellationToken);

        return user is null
            ? null
            : user with { FullName = user.FullName };
    }

    public async Task<UserComposite?> GetUserByEmail(string userEmail, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        UserComposite? user = await usersRepository.GetByEmail(userEmail, cancellationToken);

        return user is null
            ? null
            : user with { FullName = user.FullName };
    }
}
