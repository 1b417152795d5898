/*
 * Registers the shared PostgreSQL data layer for dependency injection from one connection string:
 * two context factories, scoped contexts built from them, the repositories, the settings and AES
 * services, and the audit logger. Every service except the factories uses TryAdd, so a
 * registration made before this call wins.
 */
using jalridex.mdss.database.common;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Data.Repositories.Mdss;
using Mddso.Common.Logging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Mddso.Common.Data;

/// <summary>
/// Registers the shared database: both context factories (and scoped contexts), the repositories,
/// the settings/AES services and the audit logger.
/// </summary>
public static class CommonDataServiceCollectionExtensions
{
    public static IServiceCollection AddCommonData(this IServiceCollection services, string connectionString)
    {
        // Both context types use the same connection string.
        services.AddDbContextFactory<CommonDbContext>(o => o.UseNpgsql(connectionString));
        services.AddDbContextFactory<CrossTenantCommonDbContext>(o => o.UseNpgsql(connectionString));
        // A scoped context is created from the factory, so injected contexts and the factory share
        // one configuration; the scope disposes the context.
        services.TryAddScoped(sp => sp.GetRequiredService<IDbContextFactory<CommonDbContext>>().CreateDbContext());
        services.TryAddScoped(sp => sp.GetRequiredService<IDbContextFactory<CrossTenantCommonDbContext>>().CreateDbContext());

        services.TryAddScoped<ISettingsRepository, SettingsRepository>();
        // The concrete SettingsRepository can also be resolved directly.
        services.TryAddScoped<SettingsRepository>();
        // ManagedAesFactory is built per scope from the settings repository and the connection
        // string.
        services.TryAddScoped<IManagedAesFactory>(sp =>
            new ManagedAesFactory(sp.GetRequiredService<ISettingsRepository>(), connectionString));

        services.TryAddScoped<IOcmInformationRepository, OcmInformationRepository>();
        services.TryAddScoped<IOnboardingRepository, OnboardingRepository>();
        services.TryAddScoped<IUserRepository, UserRepository>();
        services.TryAddScoped<IAuthTokenRepository, AuthTokenRepository>();
        services.TryAddScoped<ISmtpRepository, SmtpRepository>();
        services.TryAddScoped<IJiraRepository, JiraRepository>();
        services.TryAddScoped<ITeamsRepository, TeamsRepository>();
        services.TryAddScoped<IGlobalLabelKeysRepository, GlobalLabelKeysRepository>();
        services.TryAddScoped<ICrossDomainLogRepository, CrossDomainLogRepository>();
        services.TryAddScoped<IWorkflowRepository, WorkflowRepository>();
        services.TryAddScoped<IProjectRepository, ProjectRepository>();
        services.TryAddScoped<IScanScheduleRepository, ScanScheduleRepository>();

        // The audit logger is registered alongside the repositories.
        services.TryAddScoped<IAuditLogger, AuditLogger>();

        return services;
    }
}
