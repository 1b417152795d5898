using Microsoft.EntityFrameworkCore;
using Npgsql;

namespace Mddso.Common.Services.Classes;

/// <summary>
/// Recognises PostgreSQL errors the cross-domain services turn into a false or null result.
/// </summary>
internal static class DbErrors
{
    /// <summary>
    /// True when saving failed because a unique index (for example one configuration per storage)
    /// already holds the value.
    /// </summary>
    public static bool IsUniqueViolation(DbUpdateException exception) =>
        exception.InnerException is PostgresException { SqlState: PostgresErrorCodes.UniqueViolation };
}
