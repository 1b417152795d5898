/*
 * Adds a default CORS policy for three local origins, but only in Development or when ALLOW_CORS
 * parses as true.
 */
using Microsoft.Extensions.Hosting;

namespace Jalridex.Mddso.Api.Configuration;

public static class CorsConfigBuilder
{
    private const string AllowCorsEnvVariableName = "ALLOW_CORS";
    private static readonly string[] AllowedOrigins =
    [
        "http://localhost:8002",
        "http://localhost:8802",
        "http://localhost:8803"
    ];

    public static void BuildCorsConfig(this IServiceCollection services, IHostEnvironment env)
    {
        // Always enable CORS in Development, or when explicitly allowed via environment variable
        if (ShouldAllowCors(env))
        {
            services.AddCors(options =>
            {
                string[] origins = AllowedOrigins;
                // AllowCredentials needs explicit origins, because ASP.NET Core refuses to combine
                // it with AllowAnyOrigin. Content-Disposition is exposed so browser scripts can
                // read download file names.
                options.AddDefaultPolicy(opt =>
                    opt.WithOrigins(origins)
                        .AllowAnyMethod()
                        .AllowAnyHeader()
                        .AllowCredentials()
                        .WithExposedHeaders("Content-Disposition"));
            });
        }
    }

    public static bool ShouldAllowCors(IHostEnvironment env)
    {
        // bool.TryParse accepts "true" in any casing; when unset, empty or any other value, CORS
        // stays off outside Development.
        return env.IsDevelopment() || (bool.TryParse(Environment.GetEnvironmentVariable(AllowCorsEnvVariableName), out var allowCors) && allowCors);
    }
}
