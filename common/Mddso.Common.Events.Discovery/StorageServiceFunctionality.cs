using System.Text.Json;

namespace Mddso.Common.Events.Discovery;

/// <summary>
/// The functionality settings of a storage, kept as JSON text in
/// <see cref="StorageInformation.StorageFunctionality"/>.
/// </summary>
public sealed class StorageServiceFunctionality
{
    /// <summary>What is known of the storage's credentials.</summary>
    public StorageCredentialsInformation CredentialsInformation { get; set; } = new();

    /// <summary>JSON text of the settings a new storage starts with.</summary>
    public static string GetDefaultValue => JsonSerializer.Serialize(new StorageServiceFunctionality());
}
