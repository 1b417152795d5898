/*
 * Real-time protection states; Enabled is 0, so it is the default value.
 */
namespace Jalridex.Mddso.Api.Dtos.Service;


public enum ServiceRealTimeProtectionStatus
{
    Enabled,
    Paused,
    Disabled
}
