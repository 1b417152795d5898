/*
 * Rewrites the generated OpenAPI document before it is served. It declares Bearer and API key
 * security schemes only for authentication schemes actually registered, and it replaces the
 * document info. It also trims trailing slashes from server URLs and hides unversioned /api/
 * routes. The scheme provider is queried again on each transformation.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi.Models;
using Jalridex.Mddso.Api.OpenApi;

namespace Jalridex.Mddso.Api.Configuration;

internal sealed class OpenApiMetadataTransformer : IOpenApiDocumentTransformer
{
    private readonly IAuthenticationSchemeProvider authenticationSchemeProvider;

    public OpenApiMetadataTransformer(IAuthenticationSchemeProvider authenticationSchemeProvider)
    {
        this.authenticationSchemeProvider = authenticationSchemeProvider;
    }

    public async Task TransformAsync(
        OpenApiDocument document,
        OpenApiDocumentTransformerContext context,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var securitySchemes = new Dictionary<string, OpenApiSecurityScheme>();

        var authenticationSchemes = await authenticationSchemeProvider.GetAllSchemesAsync();
        // "Bearer" is the default JwtBearer scheme name. The document key "ApiKey" below differs
        // from the registered scheme name "API Key".
        if (authenticationSchemes.Any(authScheme => authScheme.Name == "Bearer"))
        {
            securitySchemes.Add("Bearer", new OpenApiSecurityScheme()
            {
                Type = SecuritySchemeType.Http,
                Scheme = "bearer",
                 In = ParameterLocation.Header,
                BearerFormat = "JWT",
            });
        }

        if (authenticationSchemes.Any(authScheme => authScheme.Name == "API Key"))
        {
            securitySchemes.Add("ApiKey", new OpenApiSecurityScheme()
            {
                Name = "ApiKey",
                Type = SecuritySchemeType.ApiKey,
                Scheme = "ApiKey",
                In = ParameterLocation.Header,
            });
        }

        document.Components ??= new OpenApiComponents();
        // This replaces any security schemes already in the document rather than merging with
        // them.
        document.Components.SecuritySchemes = securitySchemes;

        document.Info = new OpenApiInfo
        {
            Title = "MetaDefender Software Supply Chain API 1.0",
            Version = "1.0", // Note: Version removed from code as it is part of route
            Description = ScalarDocumentation.GetApiDescription()
        };

        foreach (var server in document.Servers)
        {
            if (server.Url.EndsWith('/'))
            {
                server.Url = server.Url.TrimEnd('/');
            }
        }

        // Removed prefixed endpoints that are not versioned, before publishing
        // This keeps the endpoints hidden from the OpenApi documentation, but leaves old endpoints accessible
        var pathKeys = document.Paths.Keys.ToList();
        // The keys were copied to a list first, because removing from document.Paths while
        // enumerating it would throw.
        foreach (var key in pathKeys)
        {
            if (key.StartsWith("/api/", StringComparison.OrdinalIgnoreCase))
            {
                var remainingPath = key["/api/".Length..];
                // For "/api/users" the remainder "users" is removed, while "/api/v1/users" stays.
                // Any remainder starting with v is kept, so "/api/values" stays too, and paths
                // outside /api/ are untouched.
                if (!remainingPath.StartsWith("v", StringComparison.OrdinalIgnoreCase))
                {
                    document.Paths.Remove(key);
                }
            }
        }
    }
}
