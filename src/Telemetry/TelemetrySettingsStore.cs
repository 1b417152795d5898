using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Telemetry;
using jalridex.mdss.database.common;

namespace Jalridex.Mddso.Api.Telemetry;

/// <summary>
/// Reads and writes the deployment's telemetry settings (global flag, sending to the vendor and
/// the configured collectors) as one JSON row of the settings table. Collector API keys are stored
/// encrypted with the database encryption key and decrypted only when read back here.
/// </summary>
public sealed class TelemetrySettingsStore(
    CrossTenantCommonDbContext context,
    IManagedAesFactory managedAesFactory)
{
    /// <summary>
    /// Name of the settings row that holds the telemetry settings.
    /// </summary>
    public const string SettingName = "TelemetrySettings";

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// The stored settings; defaults (everything off, no collectors) when nothing is stored yet.
    /// </summary>
    public async Task<TelemetrySettings> Get(CancellationToken cancellationToken)
    {
        var row = await context.Settings.AsNoTracking()
            .FirstOrDefaultAsync(s => s.Name == SettingName, cancellationToken);
        if (string.IsNullOrEmpty(row?.Value))
        {
            return new TelemetrySettings();
        }

        var stored = JsonSerializer.Deserialize<StoredTelemetrySettings>(row.Value, JsonOptions) ?? new StoredTelemetrySettings();
        var aes = stored.Collectors.Any(c => !string.IsNullOrEmpty(c.ApiKey)) ? managedAesFactory.CreateManagedAes() : null;

        return new TelemetrySettings
        {
            Enabled = stored.Enabled,
            SendToJalridexEnabled = stored.SendToJalridexEnabled,
            Collectors = stored.Collectors.Select(c => new MdsscTelemetryCollector
            {
                Type = c.Type,
                EndpointUrl = c.EndpointUrl,
                MetricProtocol = c.MetricProtocol,
                ApiKey = string.IsNullOrEmpty(c.ApiKey) ? null : aes!.DecryptUtf8FromBase64(c.ApiKey)
            }).ToList()
        };
    }

    /// <summary>
    /// Replaces the stored settings with <paramref name="settings"/>.
    /// </summary>
    public async Task Save(TelemetrySettings settings, CancellationToken cancellationToken)
    {
        var aes = settings.Collectors.Any(c => !string.IsNullOrEmpty(c.ApiKey)) ? managedAesFactory.CreateManagedAes() : null;
        var stored = new StoredTelemetrySettings
        {
            Enabled = settings.Enabled,
            SendToJalridexEnabled = settings.SendToJalridexEnabled,
            Collectors = settings.Collectors.Select(c => new StoredCollector
            {
                Type = c.Type,
                EndpointUrl = c.EndpointUrl,
                MetricProtocol = c.MetricProtocol,
                ApiKey = string.IsNullOrEmpty(c.ApiKey) ? null : aes!.EncryptUtf8ToBase64(c.ApiKey)
            }).ToList()
        };
        var value = JsonSerializer.Serialize(stored, JsonOptions);

        var row = await context.Settings.FirstOrDefaultAsync(s => s.Name == SettingName, cancellationToken);
        if (row is null)
        {
            context.Settings.Add(new Setting { Name = SettingName, Value = value, LastUpdated = DateTime.UtcNow });
        }
        else
        {
            row.Value = value;
            row.LastUpdated = DateTime.UtcNow;
        }

        await context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Two endpoint addresses name the same collector when they differ only in case, surrounding
    /// blanks or a trailing slash.
    /// </summary>
    public static bool SameEndpoint(string left, string right) =>
        string.Equals(Normalize(left), Normalize(right), StringComparison.OrdinalIgnoreCase);

    private static string Normalize(string endpointUrl) => endpointUrl.Trim().TrimEnd('/');

    private sealed class StoredTelemetrySettings
    {
        public bool Enabled { get; set; }

        public bool SendToJalridexEnabled { get; set; }

        public List<StoredCollector> Collectors { get; set; } = [];
    }

    private sealed class StoredCollector
    {
        public TelemetryCollectorType Type { get; set; }

        public string EndpointUrl { get; set; } = string.Empty;

        public string MetricProtocol { get; set; } = string.Empty;

        public string? ApiKey { get; set; }
    }
}
