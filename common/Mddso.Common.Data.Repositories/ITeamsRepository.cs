using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Microsoft Teams connections.
/// </summary>
public interface ITeamsRepository : IRepository<Teams>
{
}
