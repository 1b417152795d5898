/*
 * Configures and starts the gateway's web host: Serilog logging, versioned controllers, auth,
 * caching, MediatR, validators, SignalR and OpenAPI, followed by the gateway's own services in the
 * dependency container. After that it builds the app, creates any missing monitored-files tables,
 * sets up the middleware and endpoints, and runs until shutdown. The order matters in three
 * places. Every registration must come before Build. Table creation must finish before Run so no
 * request reaches a missing table. The middleware order (logging, CORS, authentication,
 * authorization) decides what each later step sees.
 */
using Asp.Versioning;
using FluentValidation;
using Jalridex.Mddso.Api.Configuration;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.Factories.Classes;
using Jalridex.Mddso.Api.Factories.Interfaces;
using Jalridex.Mddso.Api.Factories.Interfaces.Licensing;
using Jalridex.Mddso.Api.Factories.Interfaces.UserQueries;
using Jalridex.Mddso.Api.Helpers;
using Jalridex.Mddso.Api.Helpers.Authentication;
using Jalridex.Mddso.Api.Helpers.CoreEngines;
using Jalridex.Mddso.Api.Helpers.CoreRules;
using Jalridex.Mddso.Api.Helpers.ScanHelpers;
using Jalridex.Mddso.Api.Helpers.Services;
using Jalridex.Mddso.Api.Helpers.Webhook;
using Jalridex.Mddso.Api.Helpers.Workflows;
using Jalridex.Mddso.Api.Integrations;
using Jalridex.Mddso.Api.Licensing.Helpers;
using Jalridex.Mddso.Api.Licensing.Interfaces;
using Jalridex.Mddso.Api.Mediator.Export.Csv;
using Jalridex.Mddso.Api.Mediator.Ocm.EnrollmentPipeline;
using Jalridex.Mddso.Api.Mediator.Ocm.UnEnrollmentPipeline;
using Jalridex.Mddso.Api.Mediator.Scans.StartScan;
using Jalridex.Mddso.Api.Mediator.Smtp.Helpers;
using Jalridex.Mddso.Api.Mediator.Users.Helpers;
using Jalridex.Mddso.Api.Queries.Classes;
using Jalridex.Mddso.Api.Queries.Interfaces;
using Jalridex.Mddso.Api.Authentication;
using Jalridex.Mddso.Api.Validators;
using Jalridex.Mddso.Api.Telemetry;
using Jalridex.Mddso.Api.Mediator.Settings.Telemetry;
using Jalridex.Mddso.Api.Services.Export.Spdx;
using Mddso.Common.Grpc.Client;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Helpers.Jobs;
using Jalridex.Mddso.Api.MonitoredFiles;
using jalridex.mdss.core.infrastructure;
using Microsoft.EntityFrameworkCore;
using Mddso.Common.Helpers.Files;
using Jalridex.Mddso.Api.Generation;
using Jalridex.Mddso.Api.Generation.Helpers;
using Jalridex.Mddso.Api.Helpers.Generation;
using Mddso.Common;
using Mddso.Common.Data.Caching;
using Mddso.Common.EventBus;
using Mddso.Common.Services.Classes;
using Mddso.Common.Services.Interfaces;
using Mddso.Common.Services.Interfaces.ServiceSpecific.Strategies;
using Mddso.Core.Common;
using Jalridex.Mddso.Api.Constants;
using Jalridex.Mddso.Api.Hubs;
using Jalridex.Mddso.Api.Repositories;
using Jalridex.Mddso.Api.Services.Classes;
using Jalridex.Mddso.Api.Services.Interfaces;
using jalridex.mdcs.common;
using jalridex.mdcs.license.client;
using jalridex.mdss.caching;
using Mddso.Common.Data;
using Mddso.Common.Data.Extensions;
using Mddso.Common.Telemetry;
using Scalar.AspNetCore;
using Serilog;

// The static logger is assigned before the builder exists, so startup errors are logged too.
// Microsoft.AspNetCore is raised to Warning to drop the framework's per-request Information
// entries, while UseSerilogRequestLogging below still writes one summary line per request.
Log.Logger = new LoggerConfiguration()
    .MinimumLevel.Information()
    .MinimumLevel.Override("Microsoft.AspNetCore", Serilog.Events.LogEventLevel.Warning)
    .WriteTo.Console()
    .CreateLogger();

var builder = WebApplication.CreateBuilder(args);
// With no arguments, UseSerilog sends the host's Microsoft.Extensions.Logging output through the
// static Log.Logger. That logger must therefore be assigned before this line.
builder.Host.UseSerilog();

var services = builder.Services;

// Controllers, with v1 assumed where a controller declares no version, so /api/v1/... and the
// unversioned api/[controller] aliases both answer.
services.AddControllers();
services.AddApiVersioning(options =>
    {
        options.DefaultApiVersion = new ApiVersion(1, 0);
        options.AssumeDefaultVersionWhenUnspecified = true;
        // Responses carry the api-supported-versions and api-deprecated-versions headers, so
        // clients can discover the available versions.
        options.ReportApiVersions = true;
    })
    .AddMvc()
    .AddApiExplorer(options =>
    {
        // The format is a literal "v" followed by the major version, plus the minor version and
        // status only when present, so version 1.0 gives the group name "v1".
        options.GroupNameFormat = "'v'VVV";
        // Replaces the {version} route parameter in explored routes with the concrete version, so
        // documented paths read /api/v1/... rather than a template.
        options.SubstituteApiVersionInUrl = true;
    });

// The connection string comes only from the process environment, not from builder.Configuration.
// If it is missing, startup stops here with InvalidOperationException before the host is built.
// The value is passed to AddCommonData below.
var connectionString = Environment.GetEnvironmentVariable("POSTGRESQL_URL")
    ?? throw new InvalidOperationException("The 'POSTGRESQL_URL' environment variable is not set.");

services.AddAuth();
services.AddAuthz();
// The environment is passed in here, and ShouldAllowCors checks it again later, so the CORS
// middleware is added only in environments where that check passes.
services.BuildCorsConfig(builder.Environment);
services.AddDistributedCache();
services.AddHttpClient();
// Registers a named client beside the default one. Callers get it through
// IHttpClientFactory.CreateClient with the same name.
services.AddHttpClient(HttpClientName.BasicClient);
// Handlers are scanned from this assembly and from the assembly that contains
// GetLicenseQueryHandler. The metrics behavior is registered as an open generic, so it wraps the
// handler of every request and response type.
services.AddMediatR(configuration => configuration
    .RegisterServicesFromAssembly(typeof(Program).Assembly)
    .RegisterServicesFromAssemblyContaining<GetLicenseQueryHandler>()
    .AddOpenBehavior(typeof(ScansStartedMetricsBehavior<,>)));
// FluentValidation validators are found by scanning this assembly and registered with the
// library's default scoped lifetime.
services.AddValidatorsFromAssembly(typeof(Program).Assembly);
services.AddSignalR();
// Defines the "v1" OpenAPI document, which MapOpenApi serves and the Scalar reference reads at the
// end of the pipeline.
services.AddOpenApi("v1", options => options.AddDocumentTransformer<OpenApiMetadataTransformer>());

// Shared database, cache and event bus.
services.AddCommonData(connectionString);
services.AddScanData();
services.AddEventBus();
services.AddCacheServiceFactory();
services.AddScoped<ICacheRepository, CacheRepository>();
services.AddCrossDomainServices();
services.AddAccountCachedProvider();
services.AddDashboard();
// The event bus service is a singleton, so the whole process shares one instance.
services.AddSingleton<IEventBusService, EventBusService>();
// The factory casts the IEventBusService singleton back to EventBusService, so both interfaces
// resolve to one shared object. If the registration above is changed to another type, this cast
// throws InvalidCastException at resolution.
services.AddSingleton<ICommonEventBusService>(sp => (EventBusService)sp.GetRequiredService<IEventBusService>());
services.AddCacheableEventBusService();
services.AddSingleton<IHttpClientProvider, HttpClientProvider>();
services.AddSingleton<IStorageClient, StorageClient>();
services.AddSingleton<IDnsResolver, DnsResolver>();
services.AddSingleton<IInternalFileTransferClient, InternalFileTransferClient>();

// Licensing: the licence client of the licence server.
services.AddSingleton<ILicenseTenantIdProvider, Jalridex.Mddso.Api.Licensing.LicenseTenantIdProvider>();
services.AddSingleton<ILicenseClient, LicenseClient>();
services.AddScoped<ILicensingCommandFactory, LicensingCommandFactory>();
services.AddScoped<ILicenseActivationValidator, LicenseActivationValidator>();
services.AddScoped<ILicenseHelper, LicenseHelper>();

// Identity: tokens, secrets, users.
services.AddScoped<ISecretManager, SecretManager>();
services.AddScoped<ISessionExtender, SessionExtender>();
services.AddScoped<IHmacAuthHelper, HmacAuthHelper>();
services.AddScoped<IAuthTokenHelper, AuthTokenHelper>();
services.AddScoped<ILoginDelayHandler, LoginDelayHandler>();
services.AddScoped<IValidateUserHelper, ValidateUserHelper>();
services.AddScoped<IUserQueryFactory, UserQueryFactory>();
services.AddScoped<IVersionQueryFactory, VersionQueryFactory>();

// Gateway helpers.
services.AddScoped<IEnrollmentPipeline, EnrollmentPipelineCommandHandler>();
services.AddScoped<IUnEnrollmentPipeline, UnEnrollmentPipelineCommandHandler>();
services.AddScoped<ISmtpConfigTester, SmtpConfigTester>();
services.AddScoped<IValidateSmtpServerHelper, ValidateSmtpServerHelper>();
services.AddScoped<IJiraApiHelper, JiraApiHelper>();
services.AddScoped<ICsvExportHelper, CsvExportHelper>();
services.AddScoped<IScanHelper, ScanHelper>();
services.AddScoped<IScanConfigurationHelper, ScanConfigurationHelper>();
services.AddScoped<IWorkflowScanHelper, WorkflowScanHelper>();
services.AddScoped<IScanResultHelper, ScanResultHelper>();
services.AddScoped<IScanReferenceHelper, ScanReferenceHelper>();
services.AddScoped<IScanPoolHelper, ScanPoolHelper>();
services.AddScoped<IJobReferenceResolver, JobReferenceResolver>();
services.AddScoped<IScanScheduleExtension, ScanScheduleExtension>();
services.AddScoped<IWorkflowValidator, WorkflowValidator>();
services.AddScoped<IWorkflowDtoBuilder, WorkflowDtoBuilder>();
services.AddScoped<IServiceHelper, ServiceHelper>();
services.AddScoped<IServiceContentHelper, ServiceContentHelper>();
services.AddSingleton<ICrossDomainClient, CrossDomainClient>();
services.AddScoped<IMdsscFileTransferService, MdsscFileTransferService>();
services.AddScoped<IFileHelper, FileHelper>();
services.AddScoped<IScanInstanceHelper, ScanInstanceHelper>();
services.AddScoped<IScanInstanceRulesRetriever, ScanInstanceRulesRetriever>();
services.AddScoped<IMdCoreEnginesStatusClient, MdCoreEnginesStatusClient>();
services.AddScoped<IWebhookHelper, WebhookHelper>();
services.AddScoped<IWorkflowResolver, WorkflowResolver>();
services.AddScoped<IScanConfigurationValidator, ScanConfigurationValidator>();
services.AddScoped<IScanScheduleValidator, ScanScheduleValidator>();
services.AddScoped<IScanSourceValidator, ScanSourceValidator>();
services.AddScoped<ILowsideFileDownloadService, LowsideFileDownloadService>();
// As a singleton, one registry serves every request scope, so streams registered during one
// request are visible to others.
services.AddSingleton<IIncomingFileStreamRegistry, IncomingFileStreamRegistry>();
services.AddScoped<IFileTransferStrategy, BundleFileTransferStrategy>();
// Hosted services start in registration order, so this file-transfer server starts before
// ApiServiceHostedService, StuckFileRecoveryHostedService and the log broadcaster registered
// further down.
services.AddHostedService<Mddso.Common.Grpc.Server.InternalFileTransferServerHost>();
services.AddSingleton<IServiceCapabilityResolver, ApiServiceCapabilityResolver>();

// Telemetry.
services.AddSingleton<InventoryMetrics>();
services.AddSingleton<ScanMetrics>();
services.AddSingleton<ITelemetryBootstrapper, TelemetryBootstrapper>();
services.AddSingleton<IInventorySnapshotSource, InventorySnapshotSource>();
services.AddScoped<TelemetrySettingsStore>();
services.AddScoped<ITelemetryCollectorFactory, TelemetryCollectorFactory>();

// Exports.
services.AddScoped<ISpdxFormatterFactory, SpdxFormatterFactory>();
services.AddScoped<ISpdxDocumentBuilderFactory, SpdxDocumentBuilderFactory>();
services.AddScoped<IVexBuilderHelper, VexBuilderHelper>();
services.AddScoped<IPdfBuilderHelper, PdfBuilderHelper>();
services.AddScoped<IPdfBuilder, PdfBuilder>();
// The font resolver is a process-wide static. ??= assigns it only when none is set yet, so a
// second host in the same process keeps the resolver already in place.
PdfSharp.Fonts.GlobalFontSettings.FontResolver ??= new EmbeddedFontResolver();

// Start: event bus, database key check, then the bus subscribers.
services.AddSingleton<IDbKeyVerifier, DbKeyVerifier>();
services.AddScoped<IScanService, ScanService>();
services.AddScoped<IPackageService, PackageService>();
services.AddScoped<ICrossDomainService, CrossDomainHostedService>();
services.AddSingleton<IDirectFileService, DirectFileService>();
services.AddHostedService<Jalridex.Mddso.Api.ApiServiceHostedService>();

// Binds the options from the section named by SectionName. If that section is absent, the options
// keep the defaults of their class.
services.Configure<StuckFileRecoveryOptions>(builder.Configuration.GetSection(StuckFileRecoveryOptions.SectionName));
services.AddScoped<ICachedProvider<FileDto>, FileCachedProvider>();
services.AddScoped<IStuckFileRecoveryRepository, StuckFileRecoveryRepository>();
services.AddScoped<IStuckFileRecoveryService, StuckFileRecoveryService>();
services.AddHostedService<StuckFileRecoveryHostedService>();

services.AddMonitoredFilesFeature(builder.Configuration);

// The cross-domain hub's live log feed.
services.AddSingleton<CrossDomainLogsBroadcaster>();
// The factory returns the singleton registered just above instead of building a new broadcaster,
// so the hub's paged broadcaster is that same object.
services.AddSingleton<IPagedBroadcaster<CrossDomainTransferHub>>(sp => sp.GetRequiredService<CrossDomainLogsBroadcaster>());
// The lambda hands the host the same singleton to start and stop.
// AddHostedService<CrossDomainLogsBroadcaster>() would create a second, separate instance.
services.AddHostedService(sp => sp.GetRequiredService<CrossDomainLogsBroadcaster>());

// From here the service collection is fixed, so every registration must appear above this line.
var app = builder.Build();

// The monitored-files feature keeps its own tables in the shared database; they are created when missing.
await using (var monitoredFiles = await app.Services.GetRequiredService<IDbContextFactory<MonitoredFilesDbContext>>()
                 .CreateDbContextAsync())
{
    // Runs after Build, because it needs the built provider's context factory, and before Run, so
    // the tables exist before the first request arrives.
    await CommonDatabase.CreateMissingTablesAsync(monitoredFiles.Database);
}

// Placed first so the request log line times and records the whole pipeline, including CORS and
// authentication rejections.
app.UseSerilogRequestLogging();
if (CorsConfigBuilder.ShouldAllowCors(app.Environment))
{
    // CORS runs before authentication so preflight requests are answered without going through the
    // authentication handlers.
    app.UseCors();
}
app.UseAuthentication();
// Authorization must follow authentication so that policies see the user that authentication
// established.
app.UseAuthorization();

app.MapControllers();
// The base address a lowside peer probes before it sends (CrossDomainClient.IsHighsideReachableAsync).
app.MapGet("/", () => Results.Ok()).AllowAnonymous();
app.MapHub<CrossDomainTransferHub>(HubConstants.Paths.CrossDomainTransfer);
app.MapOpenApi();
app.MapScalarApiReference();

// Blocks until the host shuts down, starting the hosted services in their registration order.
app.Run();

/// <summary>The gateway's start; public so tests can host it.</summary>
public partial class Program;
