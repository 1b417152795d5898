// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Wire values of <see cref="StatusType"/>, for <see cref="StorageStatus.StatusType"/>, which travels as an int.
/// </summary>
public static class StorageStatusType
{
    public const int Healthy = (int)jalridex.mdss.core.infrastructure.StatusType.Healthy;
    public const int CreationInProgress = (int)jalridex.mdss.core.infrastructure.StatusType.CreationInProgress;
    public const int Unhealthy = (int)jalridex.mdss.core.infrastructure.StatusType.Unhealthy;
    public const int DeletionInProgress = (int)jalridex.mdss.core.infrastructure.StatusType.DeletionInProgress;
}
