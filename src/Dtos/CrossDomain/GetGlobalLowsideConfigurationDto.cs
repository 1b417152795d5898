/*
 * Read view of the global lowside settings, holding the highside address and enabled flag but no
 * authorization token.
 */
namespace Jalridex.Mddso.Api.Dtos.CrossDomain;

public class GetGlobalLowsideConfigurationDto
{
    public required string HighsideAddress { get; init; }

    public required bool Enabled { get; init; }
}
