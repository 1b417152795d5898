using System.Text.RegularExpressions;
using jalridex.mdss.database.common;
using Mddso.Common.Data.Contexts;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace Mddso.Common.Data;

/// <summary>
/// Creates the shared schema at start. Every table and index of <see cref="CommonDbContext"/> is
/// created when missing (CREATE ... IF NOT EXISTS), so it runs safely beside other contexts' tables
/// and from several processes at once (serialized by an advisory lock). Existing tables are not
/// altered. Also stores the default OCM enrollment row when there is none.
/// </summary>
public static partial class CommonDatabase
{
    private const long SchemaLockId = 0x4D44_5353_4F31; // arbitrary, fixed

    /// <summary>
    /// Runs <see cref="EnsureSchemaAsync(CommonDbContext, CancellationToken)"/> with a context from
    /// the registered factory (see AddCommonData).
    /// </summary>
    public static async Task EnsureCommonSchemaAsync(this IServiceProvider services, CancellationToken cancellationToken = default)
    {
        var factory = services.GetRequiredService<IDbContextFactory<CommonDbContext>>();
        await using var context = await factory.CreateDbContextAsync(cancellationToken);
        await EnsureSchemaAsync(context, cancellationToken);
    }

    public static async Task EnsureSchemaAsync(string connectionString, CancellationToken cancellationToken = default)
    {
        var options = new DbContextOptionsBuilder<CommonDbContext>().UseNpgsql(connectionString).Options;
        await using var context = new CommonDbContext(options);
        await EnsureSchemaAsync(context, cancellationToken);
    }

    public static async Task EnsureSchemaAsync(CommonDbContext context, CancellationToken cancellationToken = default)
    {
        // Creates the database itself when missing (no tables then), else does nothing.
        var creator = context.Database.GetService<Microsoft.EntityFrameworkCore.Storage.IRelationalDatabaseCreator>();
        if (!await creator.ExistsAsync(cancellationToken))
        {
            await creator.CreateAsync(cancellationToken);
        }

        await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken);
        await context.Database.ExecuteSqlRawAsync("SELECT pg_advisory_xact_lock({0})", [SchemaLockId], cancellationToken);
        await CreateMissingTablesAsync(context.Database, cancellationToken);

        if (!await context.OcmInformation.AnyAsync(cancellationToken))
        {
            context.OcmInformation.Add(new OcmInformation());
            await context.SaveChangesAsync(cancellationToken);
        }

        await transaction.CommitAsync(cancellationToken);
    }

    /// <summary>
    /// Creates the tables, indexes and sequences of a context's model that do not exist yet; existing ones are
    /// left as they are.
    /// </summary>
    public static Task CreateMissingTablesAsync(DatabaseFacade database, CancellationToken cancellationToken = default) =>
        database.ExecuteSqlRawAsync(MakeIdempotent(database.GenerateCreateScript()), cancellationToken);

    private static string MakeIdempotent(string script)
    {
        script = CreateTable().Replace(script, "CREATE TABLE IF NOT EXISTS ");
        script = CreateIndex().Replace(script, m => m.Value.TrimEnd() + " IF NOT EXISTS ");
        script = CreateSequence().Replace(script, "CREATE SEQUENCE IF NOT EXISTS ");
        // Braces would be read as format placeholders by ExecuteSqlRaw.
        return script.Replace("{", "{{").Replace("}", "}}");
    }

    [GeneratedRegex(@"CREATE TABLE (?!IF NOT EXISTS)", RegexOptions.IgnoreCase)]
    private static partial Regex CreateTable();

    [GeneratedRegex(@"CREATE (UNIQUE )?INDEX (?!IF NOT EXISTS)", RegexOptions.IgnoreCase)]
    private static partial Regex CreateIndex();

    [GeneratedRegex(@"CREATE SEQUENCE (?!IF NOT EXISTS)", RegexOptions.IgnoreCase)]
    private static partial Regex CreateSequence();
}
