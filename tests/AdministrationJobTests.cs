/*
 * Exercises the licence, OCM, audit and external-logger endpoints of the running program through
 * the shared GatewayFixture. Each test logs in for a JWT, sends HTTP requests with gateway.Send or
 * PostJson, and reads the bodies with Json. Where a step is behind the licence policy or needs
 * stored state, the test goes into the program's own service provider with gateway.InScope, either
 * writing through IOcmInformationRepository or sending MediatR requests. OcmUrl, Syslog and Modify
 * are internal so the rule tests can reuse them, and all tests in the collection share the one
 * fixture, so stored records such as the OCM enrolment are seen across tests.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus.Events.ExternalLoggers;
using Jalridex.Mddso.Api.Mediator;
using Jalridex.Mddso.Api.Mediator.ExternalLoggers.Enumerate;
using Jalridex.Mddso.Api.Mediator.ExternalLoggers.Modify;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace Jalridex.Mddso.Api.Tests;

/// <summary>The administration jobs (licences, OCM, audit, external loggers), each through the started program.</summary>
[Collection(GatewayCollection.Name)]
public sealed class AdministrationJobTests(GatewayFixture gateway)
{
    /// <summary>Where the stand-in OCM console listens (its own setting, as the stand-in reads it).</summary>
    internal static readonly string OcmUrl =
        Environment.GetEnvironmentVariable("OCM_STANDIN_URL") is { Length: > 0 } url ? url : "http://127.0.0.1:5184";

    /// <summary>
    /// The program runs with no activated licence, so every licence call here takes its refusal
    /// path, and the test checks the status and message of each one.
    /// </summary>
    [Fact]
    public async Task Licences_none_refused_activations_deployment_id_and_nothing_to_deactivate()
    {
        var jwt = await gateway.Login();
        // Reading the licence answers 404 because no licence is stored.
        Assert.Equal(HttpStatusCode.NotFound, (await gateway.Send(HttpMethod.Get, "/api/v1/Licenses", jwt)).StatusCode);

        using var online = await gateway.Send(HttpMethod.Post, "/api/v1/Licenses/online", jwt, new { key = "ABCD-1234" });
        Assert.Equal(HttpStatusCode.BadRequest, online.StatusCode);
        // An online activation is refused with 400, and the reason is in responseMessage, not only
        // in the status.
        Assert.Contains("does not accept this activation key", (await Json(online))["responseMessage"]!.GetValue<string>());

        // The offline route takes a multipart form whose licenseContent part is the file; this one
        // holds only a deploymentId line, and the program refuses it.
        using var form = new MultipartFormDataContent();
        form.Add(new ByteArrayContent("deploymentId: x\n"u8.ToArray()), "licenseContent", "licence.yml");
        // The local Send overload is used here because the body is multipart content that goes out
        // unchanged, with just a Bearer header added.
        using var offline = await Send(HttpMethod.Post, "/api/v1/Licenses/offline", jwt, form);
        Assert.Equal(HttpStatusCode.BadRequest, offline.StatusCode);
        Assert.Contains("does not accept this licence file", (await Json(offline))["responseMessage"]!.GetValue<string>());

        using var deploymentId = await gateway.Send(HttpMethod.Get, "/api/v1/Licenses/current-deployment-id", jwt);
        Assert.Equal(HttpStatusCode.OK, deploymentId.StatusCode);
        // A deployment id exists even without a licence, and it must parse as a GUID.
        Assert.True(Guid.TryParse((await Json(deploymentId))["currentDeploymentId"]!.GetValue<string>(), out _));

        using var deactivate = await gateway.Send(HttpMethod.Delete, "/api/v1/Licenses", jwt);
        // Deactivating with nothing stored is a 404 with a fixed message rather than a quiet
        // success.
        Assert.Equal(HttpStatusCode.NotFound, deactivate.StatusCode);
        Assert.Equal("No license found to deactivate", (await Json(deactivate))["responseMessage"]!.GetValue<string>());
    }

    [Fact]
    public async Task Ocm_read_enrol_refused_without_licence_and_unenrol_through_the_console()
    {
        var jwt = await gateway.Login();
        // Enrolment has to read the licence first, so with none it fails with responseKey
        // REST_API_MSG_UNABLE_TO_RETRIEVE_LICENSE.
        using var enrol = await gateway.Send(HttpMethod.Put, "/api/v1/Ocm", jwt, new { regCode = "RC-1", serverApi = OcmUrl });
        Assert.Equal(HttpStatusCode.BadRequest, enrol.StatusCode);
        Assert.Equal("REST_API_MSG_UNABLE_TO_RETRIEVE_LICENSE", (await Json(enrol))["responseKey"]!.GetValue<string>());
        // Reading the OCM record is sent without a JWT; the refused enrolment left serverApi
        // unset, and the record's id is reused for the repository write below.
        var stored = (await Json(await gateway.Send(HttpMethod.Get, "/api/v1/Ocm")))["ocmInformation"]!;
        Assert.Null(stored["serverApi"]);

        // An enrolment as an earlier, licensed enrol would have stored it, pointed at the stand-in console.
        await gateway.InScope(sp => sp.GetRequiredService<IOcmInformationRepository>().Update(new OcmInformation
        {
            Id = stored["id"]!.GetValue<string>(), EnrollStatus = EnrollStatus.Success, RegistrationCode = "RC-1",
            ServerApi = OcmUrl, DeploymentId = Guid.NewGuid().ToString()
        }));
        // Confirms the repository write is what the endpoint now returns.
        Assert.Equal(OcmUrl, (await Json(await gateway.Send(HttpMethod.Get, "/api/v1/Ocm")))["ocmInformation"]!["serverApi"]!.GetValue<string>());

        // Unenrolling with a stored enrolment that points at OcmUrl answers 200, and serverApi is
        // cleared from the record afterwards.
        using var unenrol = await gateway.Send(HttpMethod.Delete, "/api/v1/Ocm", jwt);
        Assert.Equal(HttpStatusCode.OK, unenrol.StatusCode);
        Assert.Null((await Json(await gateway.Send(HttpMethod.Get, "/api/v1/Ocm")))["ocmInformation"]!["serverApi"]);
    }

    [Fact]
    public async Task Audit_lists_login_user_and_smtp_changes_paged_and_filtered()
    {
        var jwt = await gateway.Login();
        // Creating a user, updating its full name and posting SMTP settings give the audit entries
        // that the queries below look for.
        var auditee = await gateway.PostJson("/api/v1/users",
            new { userName = "auditee", password = "Audit-Pass-123!", email = "auditee@example.com", fullName = "Audi T", role = 2 }, jwt);
        using var update = await gateway.Send(HttpMethod.Put, "/api/v1/users", jwt,
            new { userId = auditee["userDto"]!["userId"]!.GetValue<string>(), fullName = "Audi Audited" });
        Assert.Equal(HttpStatusCode.OK, update.StatusCode);
        using var smtp = await gateway.Send(HttpMethod.Post, "/api/v1/smtp", jwt, new
        {
            host = "localhost", baseUrl = "http://localhost", port = 2525, senderAddress = "noreply@example.com",
            senderName = "Audit", domain = "example.com", username = "", password = "", secureSocketOption = 0
        });

        // One page per log type (LoggedIn 600, UserUpdated 605, Smtp 975), merged.
        var page = await Json(await gateway.Send(HttpMethod.Get, "/api/v1/Audit?Start=0&Count=1&LogType=600&LogType=605&LogType=975", jwt));
        // Each entry's properties.logType shows which of the requested log types it came from.
        var types = page["entries"]!.AsArray().Select(e => e!["properties"]!["logType"]!.GetValue<int>()).ToList();
        // With Count=1 each log type adds one entry, and the test requires them in the order the
        // LogType parameters were given: 600, 605, 975.
        Assert.Equal([600, 605, 975], types);
        // totalCount is checked only as a lower bound, because every login in the shared program
        // adds more LoggedIn entries.
        Assert.True(page["totalCount"]!.GetValue<long>() >= 3);
        // By the order above, index 1 is the UserUpdated entry.
        Assert.Contains("User updated", page["entries"]![1]!["renderedMessage"]!.GetValue<string>());

        // CategoryType=6 is the Users category (AuditCategoryType.Users maps to "6"), narrowed
        // further by the search text.
        var users = await Json(await gateway.Send(HttpMethod.Get, "/api/v1/Audit?CategoryType=6&Search=auditee", jwt));
        Assert.All(users["entries"]!.AsArray(), e => Assert.Equal(6, e!["properties"]!["category"]!.GetValue<int>()));
        // Among the auditee's entries there must be at least one of log type 602.
        Assert.Contains(users["entries"]!.AsArray(), e => e!["properties"]!["logType"]!.GetValue<int>() == 602);

        using var bad = await gateway.Send(HttpMethod.Get, "/api/v1/Audit?Start=abc&Count=10", jwt);
        // A non-numeric Start fails binding with 400, and the body carries the text "Characters
        // are not allowed.".
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
        Assert.Contains("Characters are not allowed.", await bad.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task External_loggers_added_listed_updated_and_deleted_behind_the_licence_policy()
    {
        var jwt = await gateway.Login();
        // Over HTTP the external-logger list is 403 in this licence state, so the steps below send
        // MediatR requests directly and skip the controller and its policy.
        Assert.Equal(HttpStatusCode.Forbidden, (await gateway.Send(HttpMethod.Get, "/api/v1/ExternalLogger", jwt)).StatusCode);

        // The first add's result is not asserted, but its stored config Id is needed for the
        // update and the final check.
        var first = await Modify(ExternalLoggerOperationType.Add, Syslog("localhost", 514));
        var second = await Modify(ExternalLoggerOperationType.Add, Syslog("127.0.0.1", 1514));
        Assert.Equal(HandlerResponse.ResultType.Success, second.Result);
        // Adding the same address and port again is an Error whose message says it exists already.
        var duplicate = await Modify(ExternalLoggerOperationType.Add, Syslog("localhost", 514));
        Assert.Equal(HandlerResponse.ResultType.Error, duplicate.Result);
        Assert.Contains("exists already", duplicate.ResponseMessage);

        // Only the two accepted adds are listed, because the duplicate stored nothing.
        Assert.Equal(2, (await List()).Count);
        // The update finds the first logger by id and moves it to port 6514.
        var updated = await Modify(ExternalLoggerOperationType.Update, Syslog("localhost", 6514), first.ExternalLoggerConfig.Id);
        Assert.Equal(HandlerResponse.ResultType.Success, updated.Result);
        // A delete needs only the id; settings are null, and Modify also sends IsEnabled as null
        // for deletes.
        var deleted = await Modify(ExternalLoggerOperationType.Delete, null, second.ExternalLoggerConfig.Id);
        Assert.Equal(HandlerResponse.ResultType.Success, deleted.Result);

        // Exactly one logger is left, the first one, and its settings come back as the SyslogUdp
        // DTO carrying the updated port.
        var remaining = Assert.Single(await List());
        Assert.Equal(first.ExternalLoggerConfig.Id, remaining.Id);
        Assert.Equal(6514, Assert.IsType<SyslogUdpConnectionSettingsDto>(remaining.ConnectionSettings).Port);
    }

    /// <summary>
    /// Every logger built here uses facility Local0 and the RFC 3164 format, so two loggers differ
    /// only in address and port.
    /// </summary>
    internal static SyslogUdpConnectionSettingsDto Syslog(string address, int port) =>
        new() { ServerAddress = address, Port = port, Facility = SyslogFacilityDto.Local0, Format = SyslogOutputFormatDto.Rfc3164 };

    /// <summary>Sends the request the controller action builds (its logger type and enabled flag).</summary>
    internal Task<ModifyExternalLoggerCommandResponse> Modify(ExternalLoggerOperationType operation,
        SyslogUdpConnectionSettingsDto? settings, string? id = null) =>
        gateway.InScope(sp => sp.GetRequiredService<IMediator>().Send(new ModifyExternalLoggerCommandRequest
        {
            Id = id,
            OperationType = operation,
            LoggerType = ExternalLoggerTypeDto.SyslogUdp,
            IsEnabled = operation == ExternalLoggerOperationType.Delete ? null : true,
            ConnectionSettings = settings,
            UserInfo = new UserInfo { UserId = gateway.AdminId, UserName = GatewayFixture.AdminName }
        }));

    /// <summary>
    /// Lists loggers through EnumerateExternalLoggersQuery in a fresh scope, asserts Success, and
    /// copies the entries into a list so the tests can count and index them.
    /// </summary>
    private async Task<List<ExternalLoggerConfigDto>> List()
    {
        var response = await gateway.InScope(sp => sp.GetRequiredService<IMediator>().Send(new EnumerateExternalLoggersQuery()));
        Assert.Equal(HandlerResponse.ResultType.Success, response.Result);
        return response.Entries.ToList();
    }

    /// <summary>
    /// Sends any HttpContent with a Bearer header on the fixture's client; the multipart
    /// offline-licence upload uses it.
    /// </summary>
    private Task<HttpResponseMessage> Send(HttpMethod method, string path, string jwt, HttpContent content)
    {
        var request = new HttpRequestMessage(method, path) { Content = content };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", jwt);
        return gateway.Client.SendAsync(request);
    }

    /// <summary>
    /// Reads the whole body as text and parses it into a node that the callers index by property
    /// name.
    /// </summary>
    private static async Task<JsonNode> Json(HttpResponseMessage response) =>
        JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
}
