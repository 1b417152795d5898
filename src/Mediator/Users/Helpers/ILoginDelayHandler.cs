/*
 * Declares login-delay handling for a UserComposite: async calls raise or reset the delay, while
 * synchronous calls report whether the account is temporarily disabled and its wait time as string
 * pairs.
 */
namespace Jalridex.Mddso.Api.Mediator.Users.Helpers
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using global::Mddso.Common.Data.Composites;

    public interface ILoginDelayHandler
    {
        Task IncreaseLoginDelayTime(UserComposite user, CancellationToken cancellationToken);

        Task ResetLoginDelayTime(UserComposite user, CancellationToken cancellationToken);

        bool IsAccountTemporarilyDisabled(UserComposite user);

        Dictionary<string, string> GetWaitTime(UserComposite user);
    }
}
