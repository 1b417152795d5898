/*
 * Input for adding a Teams connection; ApiKey is optional and defaults to empty, while the other
 * three are required.
 */
namespace Jalridex.Mddso.Api.Mediator.Teams.AddTeamsConnection;

public class AddTeamsConnectionCommandRequest : IRequest<AddTeamsConnectionCommandResponse>
{
    public required string Name { get; set; }
    public string ApiKey { get; init; } = string.Empty;
    public required string WebhookUrl { get; init; }
    public required string ProductAddress { get; init; }
}
