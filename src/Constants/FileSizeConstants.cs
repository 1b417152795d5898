/*
 * Byte units on a 1024 base, so OneMegaByte is 1,048,576, plus an encoding overhead fraction of
 * 0.37.
 */
namespace Jalridex.Mddso.Api.Constants;

public static class FileSizeConstants
{
    public const int OneKiloByte     = 1024;
    public const int OneMegaByte     = OneKiloByte * 1024;
    public const double EncodingOverheadPercentage = 0.37;
}
