using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// A set of column changes applied to one stored token; built by <see cref="AuthTokenUpdateDefinitions"/>.
/// </summary>
public sealed class AuthTokenUpdateDefinition(Action<AuthToken> apply)
{
    public void ApplyTo(AuthToken token) => apply(token);
}
