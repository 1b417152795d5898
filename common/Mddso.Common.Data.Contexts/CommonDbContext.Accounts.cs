using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace Mddso.Common.Data.Contexts;

/// <summary>
/// The accounts table (written by the accounts service).
/// </summary>
public partial class CommonDbContext
{
    public DbSet<Account> Accounts => Set<Account>();
}
