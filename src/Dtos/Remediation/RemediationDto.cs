/*
 * Translates remediation actions between a DTO, made of a type name plus a free-form Config
 * object, and the concrete Mddso.Common.Models remediation classes. ToRemediation switches on the
 * Type string and pulls each class's fields out of Config through the private Get helpers, which
 * throw RemediationException for missing required values. ToRemediationDto does the reverse,
 * writing the same type names and Config keys that ToRemediation reads. An unrecognised type name
 * or model class throws RemediationException in either direction.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Mddso.Common.Models;
using Jalridex.Mddso.Api.Exceptions;

namespace Jalridex.Mddso.Api.Dtos.Remediation;

[Serializable]
public class RemediationDto
{
    public required bool IsEnabled { get; init; }
    public required string Type { get; init; }
    /// <summary>
    /// Its shape depends on Type: an object with keys such as TeamsId or ServiceConnections, or
    /// null for types that need no settings.
    /// </summary>
    public JsonNode? Config { get; init; }

    /// <summary>
    /// Used when a SoftDeleteRemediation has no CommitMessage in Config, whether it is enabled or
    /// not.
    /// </summary>
    private const string DefaultCommitMessage = "MetaDefender Software Supply Chain - Soft Delete Remediation";

    private const string EmailRecipientsRequiredMessage = "EmailRecipients list is required for EmailRemediation";
    private const string ServiceConnectionsRequiredMessage = "ServiceConnections list is required for CopyRemediation";
    private const string SourceServiceIdRequiredMessage = "Source ServiceId is required for CopyRemediation";
    private const string DestinationServiceIdRequiredMessage = "Destination ServiceId is required for CopyRemediation";
    private const string SourceRepositoryRequiredMessage = "SourceRepository is required for CopyRemediation";
    private const string DestinationRepositoryRequiredMessage = "DestinationRepository is required for CopyRemediation";

    public global::Mddso.Common.Models.Remediation ToRemediation()
    {
        // IsEnabled is passed as the required flag. A disabled remediation may omit its settings
        // and gets empty strings or lists instead, while an enabled one with a missing value
        // throws RemediationException. Type matching is exact and case-sensitive, so
        // "emailremediation" falls to the discard arm and throws.
        return Type switch
        {
            "EmailRemediation" => new EmailRemediation
            {
                IsEnabled = IsEnabled,
                EmailRecipients = GetEmailRecipients(IsEnabled)
            },
            "TeamsRemediation" => new TeamsRemediation
            {
                IsEnabled = IsEnabled,
                TeamsId = GetConfigValue("TeamsId", nameof(TeamsRemediation), IsEnabled)
            },
            "CopyRemediation" => new CopyRemediation
            {
                IsEnabled = IsEnabled,
                ServiceConnections = GetServiceConnections(IsEnabled)
            },
            "SoftDeleteRemediation" => new SoftDeleteRemediation
            {
                IsEnabled = IsEnabled,
                CommitMessage = Config?["CommitMessage"]?.GetValue<string>() ?? DefaultCommitMessage
            },
            "PackageDeleteRemediation" => new PackageDeleteRemediation { IsEnabled = IsEnabled },
            "JiraRemediation" => new JiraRemediation
            {
                IsEnabled = IsEnabled,
                JiraId = GetConfigValue("JiraId", nameof(JiraRemediation), IsEnabled),
                Project = GetConfigValue("Project", nameof(JiraRemediation), IsEnabled),
                ProjectId = GetConfigValue("ProjectId", nameof(JiraRemediation), IsEnabled),
            },
            "CrossDomainTransferRemediation" => new CrossDomainTransferRemediation { IsEnabled = IsEnabled },
            _ => throw new RemediationException($"Unknown remediation type: {Type}")
        };
    }

    private string GetConfigValue(string fieldName, string remediationType, bool required) =>
        Config?[fieldName]?.GetValue<string>() ?? (required ? throw new RemediationException($"{fieldName} is required for {remediationType}") : string.Empty);

    private IEnumerable<string> GetEmailRecipients(bool required) =>
        Config?["EmailRecipients"] is JsonArray array
            ? JsonSerializer.Deserialize<IEnumerable<string>>(array) ?? []
            : required ? throw new RemediationException(EmailRecipientsRequiredMessage) : [];

    private List<ServiceConnection> GetServiceConnections(bool required) =>
        Config?["ServiceConnections"] is JsonArray array
            ? array.Select(mappingNode => new ServiceConnection
            {
                SourceServiceId = mappingNode?["SourceServiceId"]?.GetValue<string>() ?? throw new RemediationException(SourceServiceIdRequiredMessage),
                DestinationServiceId = mappingNode["DestinationServiceId"]?.GetValue<string>() ?? throw new RemediationException(DestinationServiceIdRequiredMessage),
                SourceRepositoryId = mappingNode["SourceRepositoryId"]?.GetValue<string>() ?? throw new RemediationException(SourceRepositoryRequiredMessage),
                DestinationRepositoryId = mappingNode["DestinationRepositoryId"]?.GetValue<string>() ?? throw new RemediationException(DestinationRepositoryRequiredMessage),
                SourceRepositoryPackageType = mappingNode["SourceRepositoryPackageType"]?.GetValue<string>() ?? string.Empty,
                DestinationRepositoryPackageType = mappingNode["DestinationRepositoryPackageType"]?.GetValue<string>() ?? string.Empty
            }).ToList()
            : required ? throw new RemediationException(ServiceConnectionsRequiredMessage) : [];
}

public static class AutoMapperLazy
{
    public static RemediationDto ToRemediationDto(this global::Mddso.Common.Models.Remediation remediation)
    {
        return remediation switch
        {
            EmailRemediation email => new RemediationDto
            {
                IsEnabled = email.IsEnabled,
                Type = "EmailRemediation",
                Config = new JsonObject { ["EmailRecipients"] = JsonNode.Parse(JsonSerializer.Serialize(email.EmailRecipients)) }
            },
            TeamsRemediation teams => new RemediationDto
            {
                IsEnabled = teams.IsEnabled,
                Type = "TeamsRemediation",
                Config = new JsonObject { ["TeamsId"] = teams.TeamsId }
            },
            CopyRemediation copy => new RemediationDto
            {
                IsEnabled = copy.IsEnabled,
                Type = "CopyRemediation",
                Config = new JsonObject
                {
                    ["ServiceConnections"] = new JsonArray([.. copy.ServiceConnections.Select(mapping => new JsonObject
                    {
                        ["SourceServiceId"] = mapping.SourceServiceId,
                        ["DestinationServiceId"] = mapping.DestinationServiceId,
                        ["SourceRepositoryId"] = mapping.SourceRepositoryId,
                        ["DestinationRepositoryId"] = mapping.DestinationRepositoryId,
                        ["SourceRepositoryPackageType"] = mapping.SourceRepositoryPackageType,
                        ["DestinationRepositoryPackageType"] = mapping.DestinationRepositoryPackageType
                    })])
                }
            },
            SoftDeleteRemediation soft => new RemediationDto
            {
                IsEnabled = soft.IsEnabled,
                Type = "SoftDeleteRemediation",
                Config = new JsonObject { ["CommitMessage"] = soft.CommitMessage }
            },
            PackageDeleteRemediation packageDelete => new RemediationDto
            {
                IsEnabled = packageDelete.IsEnabled,
                Type = "PackageDeleteRemediation",
                Config = null
            },
            JiraRemediation jira => new RemediationDto
            {
                IsEnabled = jira.IsEnabled,
                Type = "JiraRemediation",
                Config = new JsonObject
                {
                    ["JiraId"] = jira.JiraId,
                    ["Project"] = jira.Project,
                    ["ProjectId"] = jira.ProjectId,
                }
            },
            CrossDomainTransferRemediation crossDomainTransfer => new RemediationDto
            {
                IsEnabled = crossDomainTransfer.IsEnabled,
                Type = "CrossDomainTransferRemediation",
                Config = null
            },
            _ => throw new RemediationException($"Remediation type {remediation.GetType().Name} is not supported")
        };
    }
}
