using Jalridex.Mddso.Api.Dtos.Version;

namespace Jalridex.Mddso.Api.Queries.Interfaces;

/// <summary>
/// Reads the build version of the running gateway.
/// </summary>
public interface IGetBuildVersionDtoQuery : IQuery<BuildVersionDto>
{
}
