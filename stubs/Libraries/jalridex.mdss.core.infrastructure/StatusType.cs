// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Health of a storage as kept by the storage service.
/// </summary>
public enum StatusType
{
    Healthy = 0,
    CreationInProgress = 1,
    Unhealthy = 2,
    DeletionInProgress = 3
}
