using Asp.Versioning;
using FluentValidation;
using Jalridex.Mddso.Api.Configuration;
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

Log.Logger = new LoggerConfiguration()
    .MinimumLevel.Information()
    .MinimumLevel.Override("Microsoft.AspNetCore", Serilog.Events.LogEventLevel.Warning)
    .WriteTo.Console()
    .CreateLogger();

var builder = WebApplication.CreateBuilder(args);
builder.Host.UseSerilog();

var services = builder.Services;

// Controllers, with v1 assumed where a controller declares no version, so /api/v1/... and the
// unversioned api/[controller] aliases both answer.
services.AddControllers();
services.AddApiVersioning(options =>
    {
        options.DefaultApiVersion = new ApiVersion(1, 0);
        options.AssumeDefaultVersionWhenUnspecified = true;
        options.ReportApiVersions = true;
    })
    .AddMvc()
    .AddApiExplorer(options =>
    {
        options.GroupNameFormat = "'v'VVV";
        options.SubstituteApiVersionInUrl = true;
    });

var connectionString = Environment.GetEnvironmentVariable("POSTGRESQL_URL")
    ?? throw new InvalidOperationException("The 'POSTGRESQL_URL' environment variable is not set.");

services.AddAuthz();
services.BuildCorsConfig(builder.Environment);
services.AddDistributedCache();
services.AddHttpClient();
services.AddHttpClient(HttpClientName.BasicClient);
services.AddMediatR(configuration => configuration
    .RegisterServicesFromAssembly(typeof(Program).Assembly)
    .RegisterServicesFromAssemblyContaining<GetLicenseQueryHandler>());
services.AddValidatorsFromAssembly(typeof(Program).Assembly);
services.AddSignalR();
services.AddOpenApi("v1", options => options.AddDocumentTransformer<OpenApiMetadataTransformer>());

// Shared database, cache and event bus.
services.AddCommonData(connectionString);
services.AddScanData();
services.AddEventBus();
services.AddCacheServiceFactory();
services.AddScoped<ICacheRepository, CacheRepository>();

// Licensing: the licence client of the licence server.
services.AddSingleton<ILicenseTenantIdProvider, Jalridex.Mddso.Api.Licensing.LicenseTenantIdProvider>();
services.AddSingleton<ILicenseClient, LicenseClient>();

// Telemetry.
services.AddSingleton<InventoryMetrics>();
services.AddSingleton<ScanMetrics>();
services.AddSingleton<ITelemetryBootstrapper, TelemetryBootstrapper>();

// Start: event bus, database key check, then the bus subscribers.
services.AddSingleton<IDbKeyVerifier, DbKeyVerifier>();
services.AddHostedService<Jalridex.Mddso.Api.ApiServiceHostedService>();

services.Configure<StuckFileRecoveryOptions>(builder.Configuration.GetSection(StuckFileRecoveryOptions.SectionName));

var app = builder.Build();

app.UseSerilogRequestLogging();
if (CorsConfigBuilder.ShouldAllowCors(app.Environment))
{
    app.UseCors();
}
app.UseAuthentication();
app.UseAuthorization();

app.MapControllers();
app.MapHub<CrossDomainTransferHub>(HubConstants.Paths.CrossDomainTransfer);
app.MapOpenApi();
app.MapScalarApiReference();

app.Run();

/// <summary>The gateway's start; public so tests can host it.</summary>
public partial class Program;
