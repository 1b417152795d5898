/*
 * Carries one required maximum file size, in bytes.
 */
namespace Jalridex.Mddso.Api.Controllers;

public class GetConfigurationDto
{
    public required long FileSizeLimitInBytes { get; init; }
}
