namespace Jalridex.Mddso.Api.Constants.Webhook;

/// <summary>
/// OpenAPI tags of the webhook endpoints.
/// </summary>
internal static class Tags
{
    public const string ManageWebhooks = "Manage Webhooks";
}
