/*
 * Input limits: strings up to 30 characters, API keys of exactly 36, searches of 3 to 256.
 */
namespace Jalridex.Mddso.Api.Constants;

internal static class ValidationConstants
{
    public const int StringInputMaxLength = 30;
    public const int ApiKeyLength = 36;
    public const int MinSearchLength = 3;
    public const int MaxSearchLength = 256;
}
