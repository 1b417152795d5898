// Stand-in for the platform's installer job: creates the shared schema and seeds the database encryption key
// and the JWT signing secret when they are missing. The real installer is not part of this repository.
using System.Security.Cryptography;
using jalridex.mdss.database.common;
using Mddso.Common.Data;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Jalridex.StandIn.Services.Installer;

/// <summary>Seeds what the gateway needs before it can start: schema, encryption key, JWT signing secret.</summary>
public sealed class InstallerStandIn(
    IDbContextFactory<CommonDbContext> contextFactory,
    IServiceProvider services,
    IDistributedCache cache,
    ILogger<InstallerStandIn> logger) : IHostedService
{
    /// <summary>The cache key the gateway's SecretManager reads the signing secret from.</summary>
    private const string JwtSignKeyCacheKey = "MDDSO:SecretManager.JwtSignKey";

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        await services.EnsureCommonSchemaAsync(cancellationToken);

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var key = await context.Settings.FirstOrDefaultAsync(s => s.Name == SettingNames.EncryptionKey, cancellationToken);
        if (key == null || string.IsNullOrEmpty(key.Value))
        {
            context.Settings.Add(new Setting
            {
                Name = SettingNames.EncryptionKey,
                Value = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))
            });
            await context.SaveChangesAsync(cancellationToken);
            logger.LogInformation("Database encryption key seeded.");
        }

        using var scope = services.CreateScope();
        var aes = scope.ServiceProvider.GetRequiredService<IManagedAesFactory>().CreateManagedAes();
        if (!IsReadable(await cache.GetStringAsync(JwtSignKeyCacheKey, cancellationToken), aes))
        {
            // Missing, or encrypted with another database's key: a new secret replaces it.
            var secret = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            await cache.SetStringAsync(JwtSignKeyCacheKey, aes.EncryptUtf8ToBase64(secret), cancellationToken);
            logger.LogInformation("JWT signing secret seeded.");
        }
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    private static bool IsReadable(string? encryptedSecret, IManagedAes aes)
    {
        if (encryptedSecret == null)
        {
            return false;
        }

        try
        {
            aes.DecryptUtf8FromBase64(encryptedSecret);
            return true;
        }
        catch (Exception e) when (e is CryptographicException or FormatException)
        {
            return false;
        }
    }
}
