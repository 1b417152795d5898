/*
 * Input for creating a service. Every property is required; the source is kept as raw JSON, and
 * the credentials are a string that ends up on the account.
 */
using MediatR;
using Mddso.Common.Models;
using jalridex.mdss.eventbus.common;
using System.Text.Json.Nodes;

namespace Jalridex.Mddso.Api.Mediator.Service.AddService;

public class AddServiceCommandRequest : IRequest<AddServiceCommandResponse>
{
    public required string Name { get; init; }
    public required JsonNode Source { get; init; }
    public required VendorType VendorType { get; init; }
    public required ProtocolType ProtocolType { get; init; }
    public required string Credentials { get; init; }
    public required UserInfo UserInfo { get; init; }
}
