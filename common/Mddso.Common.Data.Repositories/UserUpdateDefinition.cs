using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// A set of column changes applied to one stored user; built by <see cref="UserUpdateDefinitions"/>.
/// </summary>
public sealed class UserUpdateDefinition(Action<User> apply)
{
    public void ApplyTo(User user) => apply(user);
}
