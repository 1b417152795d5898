/*
 * Query constants: a content key, a filter key named after itself, and a cap of 10.
 */
namespace Jalridex.Mddso.Api.Constants;

public static class ServiceQueryConstants
{
    public const string Content = "content";

    public const string FilterValue = nameof(FilterValue);
    public const int ServiceAsyncThreadCap = 10;
}
