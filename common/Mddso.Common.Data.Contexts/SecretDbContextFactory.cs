using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace Mddso.Common.Data.Contexts;

/// <summary>
/// Builds a <see cref="CommonDbContext"/> outside dependency injection (startup secret reads, design
/// time). The connection string comes from the POSTGRESQL_URL environment variable.
/// </summary>
public class SecretDbContextFactory : IDesignTimeDbContextFactory<CommonDbContext>
{
    public const string ConnectionStringVariable = "POSTGRESQL_URL";

    public CommonDbContext CreateDbContext(string[] args)
    {
        var connectionString = Environment.GetEnvironmentVariable(ConnectionStringVariable);
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            throw new InvalidOperationException(
                $"The '{ConnectionStringVariable}' environment variable is not set or is empty.");
        }

        var optionsBuilder = new DbContextOptionsBuilder<CommonDbContext>();
        optionsBuilder.UseNpgsql(connectionString);
        return new CommonDbContext(optionsBuilder.Options);
    }
}
