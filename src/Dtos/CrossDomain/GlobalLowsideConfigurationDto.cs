/*
 * Global lowside settings: the highside address, an authorization token and an enabled flag, all
 * required.
 */
namespace Jalridex.Mddso.Api.Dtos.CrossDomain;

public class GlobalLowsideConfigurationDto
{
    public required string HighsideAddress { get; init; }

    public required string AuthorizationToken { get; init; }

    public required bool Enabled { get; init; }
}
