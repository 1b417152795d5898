/*
 * Tests the rules beneath the administration jobs at three levels: a pure conversion
 * (AuditFilterDto.ToAuditLogFilters), an AuditController built by hand over an IEventBusService
 * made with DispatchProxy, and handlers reached through the shared GatewayFixture. AuditBus sends
 * each RetrieveLogsRpcEvent's filter to a function the test supplies, so a test decides for each
 * log type whether its source answers or fails, and sees how the controller merges the results.
 * The logger test reuses AdministrationJobTests.Modify and Syslog. The unenrol test writes an OCM
 * record through the repository and resets it at the end, because other tests share the fixture.
 */
using System.Net;
using System.Reflection;
using System.Text.Json.Nodes;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Controllers;
using Jalridex.Mddso.Api.Dtos.Audit;
using Jalridex.Mddso.Api.Enums.Audit;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.Audit;
using Jalridex.Mddso.Api.EventBus.Events.ExternalLoggers;
using Jalridex.Mddso.Api.Mediator;
using Jalridex.Mddso.Api.Mediator.Ocm.GetOcmApikey;
using Jalridex.Mddso.Api.Models.Audit;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Jalridex.Mddso.Api.Tests;

/// <summary>The rules the administration jobs rest on: audit filters and their merging, refused logger requests, OCM key failures.</summary>
[Collection(GatewayCollection.Name)]
public sealed class AdministrationRuleTests(GatewayFixture gateway)
{
    [Fact]
    public void Audit_filters_one_per_log_type_each_with_the_shared_level_and_search()
    {
        var filters = new AuditFilterDto
        {
            LogType = [AuditLogType.LoggedIn, AuditLogType.Smtp], LogLevel = AuditLogLevel.Error, Search = "smtp"
        }.ToAuditLogFilters();
        // Each requested log type becomes its own filter, with the numeric code as a string:
        // LoggedIn gives "600" and Smtp gives "975".
        Assert.Equal(["600", "975"], filters.Select(f => f.LogType));
        // The level (Error gives "4") and the search text are copied into every filter, and
        // CategoryType stays null when none is given.
        Assert.All(filters, f => Assert.Equal(("4", "smtp", (string?)null), (f.LogLevel, f.SearchText, f.CategoryType)));

        // With no log types, exactly one filter is made, with LogType null and the Users category
        // as "6".
        var unfiltered = Assert.Single(new AuditFilterDto { CategoryType = AuditCategoryType.Users }.ToAuditLogFilters());
        Assert.Equal((null, "6"), (unfiltered.LogType, unfiltered.CategoryType));
    }

    [Fact]
    public async Task Audit_merges_the_sources_that_answer_207_on_partial_success_and_fails_when_none_does()
    {
        // LoggedIn answers with one entry of a kind the API does not know; Smtp's source fails.
        var bus = AuditBus.Create(filter => filter?.LogType == "600"
            ? new RetrieveLogsRpcResponse { Result = RpcResponse.ResultType.Success, TotalCount = 5, Entries = [Entry((AuditLogType)4242)] }
            : new RetrieveLogsRpcResponse { Result = RpcResponse.ResultType.Fail, ResponseMessage = $"source {filter?.LogType} down" });
        // The controller is built directly over AuditBus and a tenant provider that reports no
        // tenant, so no HTTP pipeline or event bus is involved.
        var controller = new AuditController(bus, new FixedTenant());

        // The two log types cause two RPC calls: 600 succeeds and 975 fails.
        var partial = Assert.IsType<ObjectResult>((await controller.EnumerateAuditLogs(
            new AuditFilterDto { LogType = [AuditLogType.LoggedIn, AuditLogType.Smtp] })).Result);
        // One answering source and one failing source give 207 Multi-Status.
        Assert.Equal(207, partial.StatusCode);
        var merged = Assert.IsType<RetrieveLogsRpcResponse>(partial.Value);
        // The merged response stays Success, takes TotalCount 5 from the source that answered, and
        // carries the failing source's message.
        Assert.Equal((RpcResponse.ResultType.Success, 5L, "source 975 down"), (merged.Result, merged.TotalCount!.Value, merged.ResponseMessage));
        // The entry with the unknown type 4242 comes out as AuditLogType.Other instead of failing
        // the merge.
        Assert.Equal(AuditLogType.Other, Assert.Single(merged.Entries!).Properties.LogType);

        var failed = Assert.IsType<ObjectResult>((await controller.EnumerateAuditLogs(
            new AuditFilterDto { LogType = [AuditLogType.Smtp, AuditLogType.UserUpdated] })).Result);
        // When both sources fail the result is 500, and the test expects the message of the
        // UserUpdated source (605), the second in the list.
        Assert.Equal(500, failed.StatusCode);
        Assert.Equal("source 605 down", Assert.IsType<RetrieveLogsRpcResponse>(failed.Value).ResponseMessage);
    }

    [Fact]
    public async Task External_logger_requests_for_an_unknown_id_or_a_kafka_logger_are_refused()
    {
        // The job tests are built over the same fixture only to reuse their Modify helper.
        var jobs = new AdministrationJobTests(gateway);
        var missing = await jobs.Modify(ExternalLoggerOperationType.Update, AdministrationJobTests.Syslog("localhost", 514), "no-such-id");
        // Updating an id that does not exist is NotFound, and the id is quoted in the message.
        Assert.Equal((HandlerResponse.ResultType.NotFound, "No external logger has the id 'no-such-id'."), (missing.Result, missing.ResponseMessage));

        // The controller fixes the type to SyslogUdp; the helper converts no other kind.
        await Assert.ThrowsAsync<NotSupportedException>(() => gateway.InScope(sp => sp.GetRequiredService<IMediator>().Send(
            new Mediator.ExternalLoggers.Modify.ModifyExternalLoggerCommandRequest
            {
                OperationType = ExternalLoggerOperationType.Add, LoggerType = ExternalLoggerTypeDto.Kafka, IsEnabled = true,
                ConnectionSettings = AdministrationJobTests.Syslog("localhost", 9092),
                UserInfo = new UserInfo { UserName = GatewayFixture.AdminName }
            })));
    }

    [Fact]
    public async Task Unenrol_keeps_the_stored_enrolment_when_the_console_refuses_the_key()
    {
        var jwt = await gateway.Login();
        // A new GUID gives a deployment the console has not bound yet.
        var deploymentId = Guid.NewGuid().ToString();
        // The console binds the deployment to the first registration code (account) that asks for it.
        var first = await gateway.InScope(sp => sp.GetRequiredService<IMediator>().Send(new GetOcmApikeyQueryRequest
        {
            DeploymentId = deploymentId, RegCode = "ACCOUNT-A", ServerApi = AdministrationJobTests.OcmUrl
        }));
        // The first request, with ACCOUNT-A, succeeds and binds the deployment to that code.
        Assert.Equal(HandlerResponse.ResultType.Success, first.Result);

        // Reading the OCM record needs no JWT, and its id is reused for both repository writes.
        var stored = (await Json(await gateway.Send(HttpMethod.Get, "/api/v1/Ocm")))["ocmInformation"]!;
        await gateway.InScope(sp => sp.GetRequiredService<IOcmInformationRepository>().Update(new OcmInformation
        {
            Id = stored["id"]!.GetValue<string>(), EnrollStatus = EnrollStatus.Success, RegistrationCode = "ACCOUNT-B",
            ServerApi = AdministrationJobTests.OcmUrl, DeploymentId = deploymentId
        }));

        // The stored code ACCOUNT-B is not the one the console bound, so the console refuses and
        // unenrolling answers 400 REST_API_MSG_ENROLLED_TO_ANOTHER_ACCOUNT.
        using var unenrol = await gateway.Send(HttpMethod.Delete, "/api/v1/Ocm", jwt);
        Assert.Equal(HttpStatusCode.BadRequest, unenrol.StatusCode);
        Assert.Equal("REST_API_MSG_ENROLLED_TO_ANOTHER_ACCOUNT", (await Json(unenrol))["responseKey"]!.GetValue<string>());
        // The record stays, so a retry still has the values the console needs to detach.
        Assert.Equal(AdministrationJobTests.OcmUrl,
            (await Json(await gateway.Send(HttpMethod.Get, "/api/v1/Ocm")))["ocmInformation"]!["serverApi"]!.GetValue<string>());
        // Resets the stored record to one holding only its id, so the enrolment written above does
        // not carry into later tests.
        await gateway.InScope(sp => sp.GetRequiredService<IOcmInformationRepository>().Update(new OcmInformation { Id = stored["id"]!.GetValue<string>() }));
    }

    /// <summary>
    /// Builds one audit entry of the given type with a fixed level, message and Authentication
    /// category; only LogType varies between calls.
    /// </summary>
    private static AuditLogRpcMessage Entry(AuditLogType type) => new()
    {
        Id = Guid.NewGuid().ToString(), Level = AuditLogLevel.Information, RenderedMessage = "entry",
        Properties = new LogPropertiesRpcMessage
        {
            LogType = type, Category = AuditCategoryType.Authentication, EventTimestamp = DateTime.UtcNow, UserId = "u", UserName = "n"
        }
    };

    private static async Task<JsonNode> Json(HttpResponseMessage response) =>
        JsonNode.Parse(await response.Content.ReadAsStringAsync())!;

    /// <summary>
    /// A tenant provider for the hand-built controller that always reports no tenant.
    /// </summary>
    private sealed class FixedTenant : IEventBusTenantProvider
    {
        public string? TenantId => null;
    }

    /// <summary>An event bus whose audit-log RPC answers per filter; any other call fails.</summary>
    public class AuditBus : DispatchProxy
    {
        /// <summary>
        /// The answer function for each filter; it is set right after DispatchProxy.Create, because
        /// the proxy is built through its parameterless constructor.
        /// </summary>
        private Func<AuditLogFilter?, RetrieveLogsRpcResponse> answer = null!;

        public static IEventBusService Create(Func<AuditLogFilter?, RetrieveLogsRpcResponse> answer)
        {
            // DispatchProxy.Create returns the interface, and the cast through object reaches the
            // AuditBus instance so the function can be stored on it.
            var bus = DispatchProxy.Create<IEventBusService, AuditBus>();
            ((AuditBus)(object)bus).answer = answer;
            return bus;
        }

        /// <summary>
        /// Only PublishRpc with a RetrieveLogsRpcEvent as its first argument gets an answer,
        /// wrapped in a completed task; any other call throws NotSupportedException named after the
        /// method.
        /// </summary>
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) =>
            targetMethod?.Name == nameof(IEventBusService.PublishRpc) && args?[0] is RetrieveLogsRpcEvent request
                ? Task.FromResult(answer(request.AuditLogFilter))
                : throw new NotSupportedException(targetMethod?.Name);
    }
}
