using jalridex.mdss.core.infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Mddso.Common.Data.Caching;

/// <summary>
/// Registers the account read-through cache as IReadCachedProvider&lt;AccountDto&gt; and
/// ICachedProvider&lt;AccountDto&gt;. Needs AddCommonData and an IDistributedCache.
/// </summary>
public static class AccountCachingServiceCollectionExtensions
{
    public static IServiceCollection AddAccountCachedProvider(this IServiceCollection services)
    {
        services.TryAddSingleton<AccountCachedProvider>();
        services.TryAddSingleton<ICachedProvider<AccountDto>>(sp => sp.GetRequiredService<AccountCachedProvider>());
        services.TryAddSingleton<IReadCachedProvider<AccountDto>>(sp => sp.GetRequiredService<AccountCachedProvider>());
        return services;
    }
}
