using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;
using Microsoft.EntityFrameworkCore;

namespace Mddso.Common.Data.Repositories;

/// <inheritdoc cref="ITeamsRepository" />
public class TeamsRepository(IDbContextFactory<CommonDbContext> contextFactory)
    : EfRepository<Teams>(contextFactory), ITeamsRepository
{
}
