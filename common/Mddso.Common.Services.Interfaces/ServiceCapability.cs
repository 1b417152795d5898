// Minimal version written by the event-bus helper (needed by ICommonEventBusService); the owner of
// Mddso.Common.Services.Interfaces completes it.
namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// Something a service can do for others, advertised for service-address discovery.
/// </summary>
public enum ServiceCapability
{
}
