using Mddso.Common.Models;

namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// Tells which capabilities and protocols a service serves (answered on address-discovery requests).
/// </summary>
public interface IServiceCapabilityResolver
{
    /// <summary>
    /// The capabilities this service offers to its siblings.
    /// </summary>
    List<ServiceCapability> GetSupportedCapabilities();

    /// <summary>
    /// The storage protocols this service handles.
    /// </summary>
    List<ProtocolType> GetSupportedProtocolTypes();
}
