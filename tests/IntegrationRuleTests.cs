using Jalridex.Mddso.Api.Dtos.Settings;
using Jalridex.Mddso.Api.Dtos.Settings.Telemetry;
using Jalridex.Mddso.Api.Helpers;
using Jalridex.Mddso.Api.Mediator;
using Jalridex.Mddso.Api.Mediator.Jira.AddJiraConnection;
using Jalridex.Mddso.Api.Mediator.Jira.UpdateJiraConnection;
using Jalridex.Mddso.Api.Mediator.Settings.Telemetry;
using Jalridex.Mddso.Api.Mediator.Smtp.AddSmtpServer;
using Jalridex.Mddso.Api.Mediator.Smtp.Helpers;
using Jalridex.Mddso.Api.Mediator.Smtp.PatchSmtpServer;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace Jalridex.Mddso.Api.Tests;

/// <summary>The rules the administration jobs rest on, through the services the program registers.</summary>
[Collection(GatewayCollection.Name)]
public sealed class IntegrationRuleTests(GatewayFixture gateway)
{
    /// <summary>
    /// A payload that breaks every rule at once has to report all four errors, so validation must
    /// not stop at the first failing field.
    /// </summary>
    [Fact]
    public async Task Smtp_validation_collects_every_invalid_field()
    {
        // An IP literal host and an http base URL with a port and a path both count as valid.
        var valid = await Validate(new SmtpDto
        {
            Host = "10.1.2.3", BaseUrl = "http://localhost:8080/app/", SenderAddress = "noreply@example.com", SenderName = "Platform"
        });
        Assert.True(valid.IsValid, valid.ErrorMessage);

        var invalid = await Validate(new SmtpDto { Host = "bad host!", BaseUrl = "ftp://example.com", SenderAddress = "", SenderName = "" });
        // The errors come back in field order: host, base URL, sender address, sender name.
        Assert.Equal(["Host is not valid", "Base url is not valid", "Sender Address is required.", "Sender Name is required."],
            invalid.Errors);
        // A sender address that is present but malformed gets its own message, not the "required"
        // one given for an empty value.
        var badSender = await Validate(new SmtpDto
        {
            Host = "smtp.example.com", BaseUrl = "https://example.com", SenderAddress = "nobody", SenderName = "P"
        });
        Assert.Equal(["Sender Address is not valid"], badSender.Errors);
    }

    [Fact]
    public async Task Smtp_connection_is_tested_only_when_enabled_and_a_patch_is_checked_merged()
    {
        // The server is disposed straight away, so nothing listens on this port afterwards and any
        // connection attempt to it fails.
        int closedPort;
        using (var closed = new TestSmtpServer("u", "p"))
        {
            closedPort = closed.Port;
        }

        var disabled = new SmtpDto
        {
            Host = "127.0.0.1", Port = closedPort, BaseUrl = "http://localhost", SenderAddress = "noreply@example.com",
            SenderName = "Platform", Domain = "example.com", Username = "u", Password = "p", IsEnabled = false
        };
        // Storing succeeds even though the port is closed, because a disabled server's connection
        // is not tested.
        Assert.Equal(HandlerResponse.ResultType.Success, (await Mediate(new AddSmtpServerCommandRequest { SmtpDto = disabled })).Result);

        var badPort = await Mediate(new PatchSmtpServerCommandRequest { SmtpDto = new PatchSmtpDto { Port = 0, BaseUrl = "nope" } });
        // Both bad fields are reported, joined with "; ".
        Assert.Equal("Port is not valid; Base url is not valid", badPort.ResponseMessage);
        var badSender = await Mediate(new PatchSmtpServerCommandRequest { SmtpDto = new PatchSmtpDto { SenderAddress = "nope" } });
        Assert.Equal("SenderAddress is not valid", badSender.ResponseMessage);
        // The patch carries only the flag. It is merged onto the stored settings and tested
        // against the closed port, so it is refused.
        var enable = await Mediate(new PatchSmtpServerCommandRequest { SmtpDto = new PatchSmtpDto { IsEnabled = true } });
        Assert.Equal("Unable to establish SMTP connection.", enable.ResponseMessage);

        // None of the three refused patches was saved: the server stays disabled, with its first
        // port and base URL.
        var stored = await gateway.InScope(services => services.GetRequiredService<ISmtpRepository>().GetSmtp());
        Assert.False(stored!.IsEnabled);
        Assert.Equal(closedPort, stored.Port);
        Assert.Equal("http://localhost", stored.BaseUrl);
    }

    [Fact]
    public async Task Jira_connection_needs_accepted_credentials_and_a_project_and_must_not_repeat_another()
    {
        // The project gives these credentials something to see. "rules-empty" below gets none, so
        // it fails even with good credentials.
        await JiraSite.CreateProject("rules", "RULE", "Rules");
        var jira = new Jira
        {
            Name = "Rules Jira", Username = JiraSite.User, ApiKey = JiraSite.Token, BaseAddress = $"{JiraSite.BaseUrl}rules/",
            ProductAddress = "http://127.0.0.1:5080/rules"
        };
        Assert.True(await Helper(h => h.IsJiraConnectionValid(jira, default)));
        Assert.False(await Helper(h => h.IsJiraConnectionValid(new Jira { BaseAddress = jira.BaseAddress, Username = JiraSite.User, ApiKey = "wrong" }, default)));
        Assert.False(await Helper(h => h.IsJiraConnectionValid(new Jira
        {
            BaseAddress = $"{JiraSite.BaseUrl}rules-empty/", Username = JiraSite.User, ApiKey = JiraSite.Token
        }, default)));

        Assert.Equal(HandlerResponse.ResultType.Success, (await Mediate(new AddJiraConnectionCommandRequest { JiraDto = Dto(jira) })).Result);
        // A name clash is found from the name alone, before any other field is compared.
        Assert.Equal("Jira connection with this name already exists.",
            await Helper(h => h.CheckExistingJiraConnection(new Jira { Name = "Rules Jira" }, default)));
        // Configurations are compared ignoring username case and trailing slashes on both
        // addresses, so this still counts as the same one.
        Assert.Equal("Jira connection with this configuration already exists.", await Helper(h => h.CheckExistingJiraConnection(new Jira
        {
            Name = "Other", Username = JiraSite.User.ToUpperInvariant(), BaseAddress = jira.BaseAddress.TrimEnd('/'),
            ProductAddress = jira.ProductAddress + "/"
        }, default)));
        // A different username makes the configuration distinct.
        Assert.Null(await Helper(h => h.CheckExistingJiraConnection(new Jira
        {
            Name = "Other", Username = "someone-else", BaseAddress = jira.BaseAddress, ProductAddress = jira.ProductAddress
        }, default)));

        await JiraSite.CreateProject("rules-2", "RULE", "Rules two");
        var second = new Jira
        {
            Name = "Rules Jira 2", Username = JiraSite.User, ApiKey = JiraSite.Token, BaseAddress = $"{JiraSite.BaseUrl}rules-2/",
            ProductAddress = "http://127.0.0.1:5080/rules-2"
        };
        Assert.Equal(HandlerResponse.ResultType.Success, (await Mediate(new AddJiraConnectionCommandRequest { JiraDto = Dto(second) })).Result);
        var id = (await gateway.InScope(services => services.GetRequiredService<IJiraRepository>().GetByName("Rules Jira 2")))!.Id;
        // Moving the second connection onto the first one's base address is refused with the
        // duplicate-configuration key.
        var clash = await Mediate(new UpdateJiraConnectionByIdCommandRequest { JiraId = id, JiraDto = Dto(second, baseAddress: jira.BaseAddress) });
        Assert.Equal("REST_API_MSG_JIRA_CONFIG_ALREADY_EXISTS", clash.ResponseKey);
        // Credentials are checked again on update, so a wrong key gives an error.
        var refused = await Mediate(new UpdateJiraConnectionByIdCommandRequest { JiraId = id, JiraDto = Dto(second, apiKey: "wrong") });
        Assert.Equal(HandlerResponse.ResultType.Error, refused.Result);
        Assert.Equal(HandlerResponse.ResultType.NotFound,
            (await Mediate(new UpdateJiraConnectionByIdCommandRequest { JiraId = "missing", JiraDto = Dto(second) })).Result);
    }

    [Fact]
    public async Task Telemetry_collectors_are_unique_by_endpoint_and_checked_before_they_are_stored()
    {
        // A fresh path keeps this endpoint from matching one added by another test or run.
        var endpoint = $"http://127.0.0.1:4318/{Guid.NewGuid():N}";
        Assert.Equal(HandlerResponse.ResultType.Success, (await AddCollector(endpoint, "grpc")).Result);

        // Endpoints are compared ignoring case and a trailing slash.
        var same = await AddCollector(endpoint.ToUpperInvariant() + "/", "grpc");
        Assert.Contains("already exists", same.ResponseMessage);
        Assert.Equal(HandlerResponse.ResultType.Error, (await AddCollector("ftp://127.0.0.1/otel", "grpc")).Result);
        // The unknown protocol is refused and nothing is stored, as the NotFound update below
        // shows.
        Assert.Equal(HandlerResponse.ResultType.Error, (await AddCollector($"{endpoint}-other", "smtp")).Result);
        Assert.Equal(HandlerResponse.ResultType.NotFound, (await Mediate(new UpdateTelemetryCollectorCommandRequest
        {
            Collector = new TelemetryCollectorRequestDto { EndpointUrl = $"{endpoint}-other", MetricProtocol = "grpc" }
        })).Result);

        // Removal matches the endpoint under the same normalisation as adding.
        Assert.Equal(HandlerResponse.ResultType.Success,
            (await Mediate(new RemoveTelemetryCollectorCommandRequest { EndpointUrl = endpoint + "/" })).Result);
        // A second removal finds nothing, so the first one really deleted it.
        Assert.Equal(HandlerResponse.ResultType.NotFound,
            (await Mediate(new RemoveTelemetryCollectorCommandRequest { EndpointUrl = endpoint })).Result);
    }

    private Task<TelemetryCommandResponse> AddCollector(string endpointUrl, string protocol) =>
        Mediate(new AddTelemetryCollectorCommandRequest
        {
            Collector = new TelemetryCollectorRequestDto { EndpointUrl = endpointUrl, MetricProtocol = protocol }
        });

    /// <summary>
    /// Copies the entity and overrides only the base address or the API key when one is given.
    /// </summary>
    private static JiraDto Dto(Jira jira, string? baseAddress = null, string? apiKey = null) => new()
    {
        Name = jira.Name, Username = jira.Username, ApiKey = apiKey ?? jira.ApiKey, BaseAddress = baseAddress ?? jira.BaseAddress,
        ProductAddress = jira.ProductAddress
    };

    /// <summary>
    /// Validation is synchronous. It is wrapped in a task only so it can run inside a scope.
    /// </summary>
    private Task<Models.ValidationResult> Validate(SmtpDto smtp) =>
        gateway.InScope(services => Task.FromResult(services.GetRequiredService<IValidateSmtpServerHelper>().Validate(smtp)));

    private Task<T> Helper<T>(Func<IJiraApiHelper, Task<T>> call) =>
        gateway.InScope(services => call(services.GetRequiredService<IJiraApiHelper>()));

    /// <summary>
    /// Each request is sent from its own service scope.
    /// </summary>
    private Task<T> Mediate<T>(IRequest<T> request) =>
        gateway.InScope(services => services.GetRequiredService<IMediator>().Send(request));
}
