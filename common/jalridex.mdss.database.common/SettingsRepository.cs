// In common/ rather than stubs/Libraries: this maker namespace works on the product's CommonDbContext
// (Mddso.Common.Data.Contexts), and stubs/Libraries cannot reference common/ without a cycle.
using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;

namespace jalridex.mdss.database.common;

/// <summary>
/// Settings reads: the encryption key through the secret context, the deployment-wide values
/// through the cross-tenant context. The contexts belong to the caller, who disposes them.
/// </summary>
public class SettingsRepository : ISettingsRepository
{
    private readonly CommonDbContext secretContext;
    private readonly CrossTenantCommonDbContext crossTenantContext;

    public SettingsRepository(CommonDbContext secretContext, CrossTenantCommonDbContext crossTenantContext)
    {
        this.secretContext = secretContext;
        this.crossTenantContext = crossTenantContext;
    }

    public async Task<Setting> GetEncryptionKey(CancellationToken cancellationToken = default)
    {
        Setting? setting;
        try
        {
            setting = await secretContext.Settings.AsNoTracking()
                .FirstOrDefaultAsync(s => s.Name == SettingNames.EncryptionKey, cancellationToken);
        }
        catch (Exception ex) when (IsMissingTable(ex))
        {
            throw new InvalidOperationException("The settings table does not exist yet, so the encryption key is not available.", ex);
        }

        if (setting is null || string.IsNullOrEmpty(setting.Value))
        {
            throw new InvalidOperationException("The database encryption key is not stored in the settings table.");
        }

        return setting;
    }

    public async Task<Setting?> GetDeploymentType(CancellationToken cancellationToken = default)
    {
        return await crossTenantContext.Settings.AsNoTracking()
            .FirstOrDefaultAsync(s => s.Name == SettingNames.DeploymentType, cancellationToken);
    }

    // 42P01: undefined_table (the installer has not created the schema yet).
    private static bool IsMissingTable(Exception ex) =>
        ex is Npgsql.PostgresException { SqlState: "42P01" }
        || ex.InnerException is Npgsql.PostgresException { SqlState: "42P01" };
}
