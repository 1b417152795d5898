/*
 * Maps each protocol to a credentials message type once, at construction, then turns a credentials
 * JSON string into an instance of that type on each Deserialize call. The constructor rejects any
 * registered type that does not derive from CredentialsMessage, so the cast after deserializing
 * cannot fail on type.
 */
using System.Text.Json;
using jalridex.mdss.core.infrastructure;
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces.ServiceSpecific;

namespace Mddso.Common.Services.Classes;

/// <summary>
/// Reads credentials JSON (property names case-insensitive) into the message type registered for
/// the protocol (see CredentialsDeserializerServiceCollectionExtensions). A later registration of
/// the same protocol wins.
/// </summary>
public sealed class CredentialsDeserializer : ICredentialsDeserializer
{
    /// <summary>
    /// Shared by every call; reusing one options instance keeps System.Text.Json's metadata cache
    /// warm.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true };

    private readonly Dictionary<ProtocolType, Type> messageTypes = new();

    public CredentialsDeserializer(IEnumerable<CredentialsMessageRegistration> registrations)
    {
        foreach (var registration in registrations)
        {
            if (!typeof(CredentialsMessage).IsAssignableFrom(registration.MessageType))
            {
                throw new ArgumentException(
                    $"{registration.MessageType} is not a {nameof(CredentialsMessage)}.", nameof(registrations));
            }

            messageTypes[registration.ProtocolType] = registration.MessageType;
        }
    }

    public CredentialsMessage? Deserialize(ProtocolType protocolType, string? credentialsJson)
    {
        // An unknown protocol throws even when the JSON is empty, so a missing registration
        // surfaces before the blank check.
        if (!messageTypes.TryGetValue(protocolType, out var messageType))
        {
            throw new NotSupportedException($"No credentials message is registered for {protocolType}.");
        }

        if (string.IsNullOrWhiteSpace(credentialsJson))
        {
            return null;
        }

        return (CredentialsMessage?)JsonSerializer.Deserialize(credentialsJson, messageType, Options);
    }
}
