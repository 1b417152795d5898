/*
 * Holds startup until the database encryption key can be read, waiting between checks with
 * exponentially growing delays. OnStarted builds a secret context from its factory and a
 * cross-tenant Npgsql context from the POSTGRESQL_URL environment variable. It wraps both in a
 * SettingsRepository, then runs EncryptionKeyExists under a Polly policy that retries on a false
 * result or any exception. GetRetryDelay supplies the wait before each retry. If the key is still
 * missing after the last attempt, an InvalidOperationException stops startup.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Contexts;
using Jalridex.Mddso.Api.Services.Interfaces;
using jalridex.mdss.database.common;
using Polly;
using Polly.Retry;
using Serilog;
using Task = System.Threading.Tasks.Task;
using CancellationToken = System.Threading.CancellationToken;

namespace Jalridex.Mddso.Api.Services.Classes;

/// <summary>
/// Service that verifies the database encryption key exists.
/// Uses exponential backoff retry logic to wait for the key.
/// </summary>
public class DbKeyVerifier : IDbKeyVerifier
{
    /// <summary>
    /// Counts retries after the first check, so the key is looked up at most seven times.
    /// </summary>
    private const int WaitForDbKeyInitializationLimit = 6;
    private const int InitialDelaySeconds = 5;
    private const int BackoffMultiplier = 2;

    /// <inheritdoc />
    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var secretDbContextFactory = new SecretDbContextFactory();
        var secretDbContext = secretDbContextFactory.CreateDbContext([]);

        await using (secretDbContext)
        {
            // This check sits outside the retry policy, so a missing or blank value fails at once
            // with no retries. By this point the secret context has already been created, and it
            // is disposed on the way out.
            var postgresConnectionString = Environment.GetEnvironmentVariable("POSTGRESQL_URL");
            if (string.IsNullOrWhiteSpace(postgresConnectionString))
            {
                throw new InvalidOperationException("The 'POSTGRESQL_URL' environment variable is not set or is empty. Cannot verify database encryption key.");
            }

            var optionsBuilder = new DbContextOptionsBuilder<CrossTenantCommonDbContext>();
            optionsBuilder.UseNpgsql(postgresConnectionString);
            var crossTenantDbContext = new CrossTenantCommonDbContext(optionsBuilder.Options);

            await using (crossTenantDbContext)
            {
                var settingsRepository = new SettingsRepository(secretDbContext, crossTenantDbContext);

                // A false result and any exception thrown by the check are both treated as
                // failures that earn another attempt after the computed delay.
                var retryPolicy = Policy.HandleResult<bool>(keyExists => !keyExists)
                    .Or<Exception>()
                    .WaitAndRetryAsync(
                        retryCount: WaitForDbKeyInitializationLimit,
                        sleepDurationProvider: GetRetryDelay,
                        onRetry: (result, timespan, attempt, context) =>
                        {
                            // Polly numbers retries from 1, so the first warning reports attempt 1
                            // with a 5 second wait.
                            Log.Warning(
                                "Database encryption key was not found ! Retry {Attempt} in {Duration}s",
                                attempt,
                                timespan.TotalSeconds);
                        });

                // Yields the result of the last attempt made. If that final attempt throws, the
                // exception propagates from here instead of a false result, and the else branch
                // below is not reached.
                var keyExists = await retryPolicy.ExecuteAsync(() => EncryptionKeyExists(settingsRepository, cancellationToken));

                if (keyExists)
                {
                    Log.Information("Database encryption key was found.");
                }
                else
                {
                    Log.Error("Database encryption key was not found after {Attempts} retries.", WaitForDbKeyInitializationLimit);
                    throw new InvalidOperationException("Database encryption key was not found. Cannot continue startup.");
                }
            }
        }
    }
    
    private static TimeSpan GetRetryDelay(int attempt)
    {
        // Delay doubles per retry: attempt 1 gives 5 s, 2 gives 10 s, 3 gives 20 s, and 6 gives
        // 5·2⁵ = 160 s. Six retries therefore wait 315 s in total before giving up.
        return TimeSpan.FromSeconds(InitialDelaySeconds * Math.Pow(BackoffMultiplier, attempt - 1));
    }
    
    private static async Task<bool> EncryptionKeyExists(
        SettingsRepository settingsRepository, 
        CancellationToken cancellationToken)
    {
        Log.Information("Checking encryption key at {Time}", DateTime.UtcNow);
        var encryptionKey = await settingsRepository.GetEncryptionKey(cancellationToken);
        // A stored key record with a null or empty Value counts as missing, which makes the policy
        // retry just as if no record existed.
        return encryptionKey != null && !string.IsNullOrEmpty(encryptionKey.Value);
    }
}
