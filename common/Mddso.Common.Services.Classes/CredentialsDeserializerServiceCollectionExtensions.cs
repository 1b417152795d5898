/*
 * Each AddCredentialsMessage call adds one protocol-to-type registration as a singleton. The
 * deserializer, which receives them all as an enumerable, is added only by the first call.
 */
using jalridex.mdss.core.infrastructure;
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces.ServiceSpecific;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Mddso.Common.Services.Classes;

/// <summary>
/// Registers ICredentialsDeserializer and the credentials message type of each protocol.
/// </summary>
public static class CredentialsDeserializerServiceCollectionExtensions
{
    public static IServiceCollection AddCredentialsMessage<T>(this IServiceCollection services, ProtocolType protocolType)
        where T : CredentialsMessage
    {
        services.AddSingleton(new CredentialsMessageRegistration(protocolType, typeof(T)));
        // TryAdd keeps chained calls from registering the deserializer more than once.
        services.TryAddSingleton<ICredentialsDeserializer, CredentialsDeserializer>();
        return services;
    }
}
