/*
 * Checks authentication rules against the running program: whether a JWT is accepted depending on
 * the user's refresh token and stored details, the order in which the scheme selector reads
 * ApiKey, Bearer and access_token, reset-token time windows, and API-key types. Each test changes
 * rows directly in CommonDbContext through WithContext, which opens a context from the factory
 * inside a gateway scope. It then watches the effect on GET /api/v1/Version, used as a probe that
 * answers 200 or 401. CreateUser makes a role-2 user through the administrator's JWT, with a
 * password derived from the name.
 */
using System.Net;
using jalridex.mdss.database.common;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Jalridex.Mddso.Api.Tests;

/// <summary>The rules the identity jobs rest on: JWT checks, the scheme selector, reset-token validity, key types.</summary>
[Collection(GatewayCollection.Name)]
public sealed class AuthenticationRuleTests(GatewayFixture gateway)
{
    [Fact]
    public async Task Jwt_is_refused_when_the_user_or_its_refresh_token_no_longer_match()
    {
        var userId = await CreateUser("frank");
        var jwt = await gateway.Login("frank", "Frank-Pass-1!");
        Assert.Equal(HttpStatusCode.OK, await Status(jwt));

        // Each accepted request slides the session: the refresh token expires an hour from now.
        var expires = await WithContext(c => c.AuthTokens.Where(t => t.UserId == userId).MaxAsync(t => t.Expires));
        // The 55-minute bound leaves slack under the one-hour slide for the time spent between the
        // request and this check.
        Assert.True(expires > DateTime.UtcNow.AddMinutes(55));

        // Moving every refresh token of the user two minutes into the past makes the same JWT fail
        // with 401.
        await WithContext(c => c.AuthTokens.Where(t => t.UserId == userId)
            .ExecuteUpdateAsync(s => s.SetProperty(t => t.Expires, DateTime.UtcNow.AddMinutes(-2))));
        Assert.Equal(HttpStatusCode.Unauthorized, await Status(jwt));

        // A fresh login restores access; after that, changing only FullName is enough for the new
        // JWT to be refused.
        jwt = await gateway.Login("frank", "Frank-Pass-1!");
        await WithContext(c => c.Users.Where(u => u.Id == userId)
            .ExecuteUpdateAsync(s => s.SetProperty(u => u.FullName, "Someone Else")));
        Assert.Equal(HttpStatusCode.Unauthorized, await Status(jwt));
    }

    [Fact]
    public async Task Scheme_selector_picks_the_api_key_first_and_bearer_only_as_written()
    {
        var jwt = await gateway.Login();

        var lowercase = new HttpRequestMessage(HttpMethod.Get, "/api/v1/Version");
        // TryAddWithoutValidation sends the lowercase "bearer" exactly as written, and the
        // selector accepts only "Bearer", so the answer is 401.
        lowercase.Headers.TryAddWithoutValidation("Authorization", $"bearer {jwt}");
        Assert.Equal(HttpStatusCode.Unauthorized, (await gateway.Client.SendAsync(lowercase)).StatusCode);

        // An ApiKey header wins over a valid Bearer token, so an unknown key is refused.
        Assert.Equal(HttpStatusCode.Unauthorized,
            (await gateway.Send(HttpMethod.Get, "/api/v1/Version", jwt, apiKey: "unknown")).StatusCode);

        // The access_token query is read only under /api/v1/hubs.
        Assert.Equal(HttpStatusCode.Unauthorized,
            (await gateway.Send(HttpMethod.Get, $"/api/v1/Version?access_token={jwt}")).StatusCode);
    }

    [Fact]
    public async Task Reset_token_is_accepted_only_within_its_validity()
    {
        var userId = await CreateUser("grace");
        // The time is taken once so that all three windows are measured from the same instant.
        var now = DateTime.UtcNow;
        await WithContext(async c =>
        {
            // The three tokens surround now: one ended a minute ago, one starts in five minutes,
            // and one started a minute ago and runs for an hour.
            c.PasswordResetTokens.AddRange(
                new PasswordResetToken { UserId = userId, SecureToken = "expired", StartValidityTime = now.AddHours(-2), EndValidityTime = now.AddMinutes(-1) },
                new PasswordResetToken { UserId = userId, SecureToken = "future", StartValidityTime = now.AddMinutes(5), EndValidityTime = now.AddHours(1) },
                new PasswordResetToken { UserId = userId, SecureToken = "current", StartValidityTime = now.AddMinutes(-1), EndValidityTime = now.AddHours(1) });
            // Returns the saved count only because WithContext needs a result type.
            return await c.SaveChangesAsync();
        });

        Assert.Equal(HttpStatusCode.BadRequest, await ValidateReset("expired"));
        Assert.Equal(HttpStatusCode.BadRequest, await ValidateReset("future"));
        // Only the token whose window contains now passes; the expired one and the future one are
        // both 400.
        Assert.Equal(HttpStatusCode.OK, await ValidateReset("current"));
    }

    [Fact]
    public async Task Only_keys_of_type_user_authenticate()
    {
        // A random 32-character hex key, made with the "N" GUID format.
        var key = Guid.NewGuid().ToString("N");
        // The key is stored as the program stores keys: encrypted with its own IManagedAesFactory
        // and Base64-encoded, while the request sends it in plain text.
        var stored = await gateway.InScope(services =>
            Task.FromResult(services.GetRequiredService<IManagedAesFactory>().CreateManagedAes().EncryptUtf8ToBase64(key)));
        await WithContext(async c =>
        {
            // A key of type "Dpm" exists for the administrator but does not authenticate, so the
            // request is 401.
            c.UserApiKeys.Add(new UserApiKey { Value = stored, Type = "Dpm", Scope = "Tenant", UserId = gateway.AdminId });
            return await c.SaveChangesAsync();
        });
        Assert.Equal(HttpStatusCode.Unauthorized, (await gateway.Send(HttpMethod.Get, "/api/v1/Version", apiKey: key)).StatusCode);

        // Changing only Type to "User" makes the same key a working credential.
        await WithContext(c => c.UserApiKeys.Where(k => k.Value == stored).ExecuteUpdateAsync(s => s.SetProperty(k => k.Type, "User")));
        Assert.Equal(HttpStatusCode.OK, (await gateway.Send(HttpMethod.Get, "/api/v1/Version", apiKey: key)).StatusCode);
    }

    /// <summary>
    /// Creates a role-2 user with the administrator's JWT; the password is the name with its first
    /// letter upper-cased, plus "-Pass-1!", so "abc" gives "Abc-Pass-1!", which lets tests log in
    /// as the user.
    /// </summary>
    private async Task<string> CreateUser(string name)
    {
        var created = await gateway.PostJson("/api/v1/users", new
        {
            userName = name, password = $"{char.ToUpperInvariant(name[0])}{name[1..]}-Pass-1!", email = $"{name}@example.com",
            fullName = name, role = 2
        }, await gateway.Login());
        // The new user's id is read from userDto.userId in the creation response.
        return created["userDto"]!["userId"]!.GetValue<string>();
    }

    /// <summary>
    /// Returns only the status of the Version probe for the given JWT.
    /// </summary>
    private async Task<HttpStatusCode> Status(string jwt)
    {
        using var response = await gateway.Send(HttpMethod.Get, "/api/v1/Version", jwt);
        return response.StatusCode;
    }

    private async Task<HttpStatusCode> ValidateReset(string token)
    {
        // Sent with no JWT, because reset-token validation is reached without a login.
        using var response = await gateway.Send(HttpMethod.Post, "/api/v1/user/password/reset-validate", body: new { secureToken = token });
        return response.StatusCode;
    }

    /// <summary>
    /// Each call gets its own scope and a context that is disposed after the action finishes, so
    /// the action must await all its work before it returns.
    /// </summary>
    private Task<T> WithContext<T>(Func<CommonDbContext, Task<T>> action) => gateway.InScope(async services =>
    {
        await using var context = await services.GetRequiredService<IDbContextFactory<CommonDbContext>>().CreateDbContextAsync();
        return await action(context);
    });
}
