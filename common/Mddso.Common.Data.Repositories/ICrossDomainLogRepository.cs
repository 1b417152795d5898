using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Cross-domain transfer step records.
/// </summary>
public interface ICrossDomainLogRepository : IRepository<CrossDomainLog>
{
}
