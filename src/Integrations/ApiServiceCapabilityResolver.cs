/*
 * Advertises a fixed capability set for this API integration: four service capabilities and only
 * the Minio protocol, each returned as a fresh list on every call.
 */
using Mddso.Common.Services.Interfaces;

using ProtocolType = Mddso.Common.Models.ProtocolType;

namespace Jalridex.Mddso.Api.Integrations;

public class ApiServiceCapabilityResolver : IServiceCapabilityResolver
{
    public List<ServiceCapability> GetSupportedCapabilities()
    {
        return
        [
            ServiceCapability.Scan,
            ServiceCapability.Cdr,
            ServiceCapability.ProcessFile,
            ServiceCapability.ProcessLargeFile
        ];
    }

    public List<ProtocolType> GetSupportedProtocolTypes()
    {
        return
        [
            ProtocolType.Minio
        ];
    }
}
