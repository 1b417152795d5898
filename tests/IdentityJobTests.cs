/*
 * Drives the identity features of the running gateway over HTTP: session login, token refresh and
 * logout, user creation, update and deletion, password reset by token, API keys, and the version
 * and configuration reads. Each test gets a JWT from the shared GatewayFixture and sends requests
 * through its Send and PostJson helpers. Where HTTP alone cannot reach a state, a test opens a
 * service scope with InScope to read or change the database, or to send MediatR requests directly.
 * The tests share one fixture through the collection, so each one creates users under its own
 * names. The Json helper asserts a 200 answer before parsing, and ListUsers relies on it.
 */
using System.Net;
using System.Text.Json.Nodes;
using Jalridex.Mddso.Api.Mediator.ApiKey.AddApiKey;
using Jalridex.Mddso.Api.Mediator.ApiKey.DeleteApiKey;
using Jalridex.Mddso.Api.Mediator.ApiKey.GenerateApiKey;
using Jalridex.Mddso.Api.Mediator.ApiKey.GetApiKeyId;
using Jalridex.Mddso.Api.Mediator.ApiKey.UpdateApiKey;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Jalridex.Mddso.Api.Tests;

/// <summary>The identity jobs, each through the started program.</summary>
[Collection(GatewayCollection.Name)]
public sealed class IdentityJobTests(GatewayFixture gateway)
{
    [Fact]
    public async Task Session_login_who_am_i_refresh_and_logout()
    {
        // Login without arguments yields the administrator's token, as the who-am-i check against
        // GatewayFixture.AdminName below confirms.
        var jwt = await gateway.Login();
        // A wrong password delays the account's next logins, so it is tried on a user of its own.
        await gateway.PostJson("/api/v1/users",
            new { userName = "eve", password = "Eve-Pass-123!", email = "eve@example.com", fullName = "Eve E", role = 2 }, jwt);
        // A failed login is answered with 400, not 401.
        using var wrong = await gateway.Send(HttpMethod.Post, "/api/v1/user/login", body: new { userName = "eve", password = "wrong" });
        Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);

        // GET on /api/v1/user returns the caller's own account under userDto.
        var me = await Json(await gateway.Send(HttpMethod.Get, "/api/v1/user", jwt));
        Assert.Equal(GatewayFixture.AdminName, me["userDto"]!["username"]!.GetValue<string>());

        // The refresh call carries no Authorization header: the current access token travels in
        // the body, and the new token comes back under jwtToken.token.
        using var refreshed = await gateway.Send(HttpMethod.Put, "/api/v1/user/token", body: new { accessToken = jwt });
        var newJwt = (await Json(refreshed))["jwtToken"]!["token"]!.GetValue<string>();
        Assert.Equal(HttpStatusCode.OK, (await gateway.Send(HttpMethod.Get, "/api/v1/user", newJwt)).StatusCode);

        // Logout is addressed by user id and uses the refreshed token.
        using var logout = await gateway.Send(HttpMethod.Delete, $"/api/v1/user/login/{gateway.AdminId}", newJwt);
        Assert.Equal(HttpStatusCode.OK, logout.StatusCode);
        // After logout even the refreshed token is refused, so logout ends the session on the
        // server rather than only on the caller's side.
        Assert.Equal(HttpStatusCode.Unauthorized, (await gateway.Send(HttpMethod.Get, "/api/v1/user", newJwt)).StatusCode);
    }

    [Fact]
    public async Task Users_are_created_listed_updated_and_deleted()
    {
        var jwt = await gateway.Login();
        var created = await gateway.PostJson("/api/v1/users",
            new { userName = "bob", password = "Bob-Pass-123!", email = "bob@example.com", fullName = "Bob B", role = 2 }, jwt);
        // The created user's id comes back under userDto.userId and is needed for the update and
        // delete routes.
        var bobId = created["userDto"]!["userId"]!.GetValue<string>();

        // The update body carries only userId and fullName, so the other fields of the user are
        // left out of the request.
        using var update = await gateway.Send(HttpMethod.Put, "/api/v1/users", jwt, new { userId = bobId, fullName = "Robert B" });
        Assert.Equal(HttpStatusCode.OK, update.StatusCode);
        // Single also fails the test if the user is missing from the listing or listed twice.
        var bob = (await ListUsers(jwt)).Single(u => u!["userId"]!.GetValue<string>() == bobId);
        Assert.Equal("Robert B", bob!["fullName"]!.GetValue<string>());

        Assert.Equal(HttpStatusCode.OK, (await gateway.Send(HttpMethod.Delete, $"/api/v1/users/{bobId}", jwt)).StatusCode);
        Assert.DoesNotContain(await ListUsers(jwt), u => u!["userId"]!.GetValue<string>() == bobId);

        // A user with an empty user name is refused with 400.
        using var empty = await gateway.Send(HttpMethod.Post, "/api/v1/users", jwt,
            new { userName = "", password = "Bob-Pass-123!", email = "e@example.com", fullName = "E", role = 2 });
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
    }

    [Fact]
    public async Task Password_reset_sets_a_new_password()
    {
        var jwt = await gateway.Login();
        var carol = await gateway.PostJson("/api/v1/users",
            new { userName = "carol", password = "Carol-Pass-1!", email = "carol@example.com", fullName = "Carol C", role = 2 }, jwt);
        var carolId = carol["userDto"]!["userId"]!.GetValue<string>();
        // An enabled SMTP configuration is stored through the repository directly, not over HTTP,
        // before any reset is requested.
        await gateway.InScope(services => services.GetRequiredService<ISmtpRepository>().UpdateSmtp(new Smtp
        {
            Host = "localhost", Port = 25, SenderAddress = "noreply@example.com", SenderName = "Platform", IsEnabled = true
        }));

        // The reset request is sent without a JWT, as a caller who cannot log in would send it.
        var known = await gateway.PostJson("/api/v1/user/password/request-reset", new { emailInput = "carol@example.com" });
        // An unknown e-mail is answered as a known one is, so the answer does not tell which e-mails have accounts.
        Assert.Equal(known.ToJsonString(),
            (await gateway.PostJson("/api/v1/user/password/request-reset", new { emailInput = "nobody@example.com" })).ToJsonString());
        // The token is read from the database because the test has no mailbox; SingleAsync needs
        // exactly one token row for this user at this point.
        var token = await gateway.InScope(async services =>
        {
            await using var context = await services.GetRequiredService<IDbContextFactory<CommonDbContext>>().CreateDbContextAsync();
            return (await context.PasswordResetTokens.SingleAsync(t => t.UserId == carolId)).SecureToken;
        });

        // The token is validated first, then used with a matching password and confirmation.
        await gateway.PostJson("/api/v1/user/password/reset-validate", new { secureToken = token });
        await gateway.PostJson("/api/v1/user/password/new-password",
            new { secureToken = token, newPassword = "Carol-New-2!", newPasswordConfirmation = "Carol-New-2!" });

        // The new password logs in, and the old one is refused with 400 on the next line.
        Assert.NotEmpty(await gateway.Login("carol", "Carol-New-2!"));
        using var old = await gateway.Send(HttpMethod.Post, "/api/v1/user/login", body: new { userName = "carol", password = "Carol-Pass-1!" });
        Assert.Equal(HttpStatusCode.BadRequest, old.StatusCode);

        // A link used after its token's end of validity is refused.
        await gateway.PostJson("/api/v1/user/password/request-reset", new { emailInput = "carol@example.com" });
        // SingleAsync again expects one token row for the user after the earlier reset and this
        // new request.
        var late = await gateway.InScope(async services =>
        {
            await using var context = await services.GetRequiredService<IDbContextFactory<CommonDbContext>>().CreateDbContextAsync();
            var expired = await context.PasswordResetTokens.SingleAsync(t => t.UserId == carolId);
            // Setting the end of validity a minute in the past makes the token expired without
            // waiting.
            expired.EndValidityTime = DateTime.UtcNow.AddMinutes(-1);
            await context.SaveChangesAsync();
            return expired.SecureToken;
        });
        using var refused = await gateway.Send(HttpMethod.Post, "/api/v1/user/password/new-password",
            body: new { secureToken = late, newPassword = "Carol-Late-3!", newPasswordConfirmation = "Carol-Late-3!" });
        // An expired token is answered with 404, the same status as a token that cannot be found.
        Assert.Equal(HttpStatusCode.NotFound, refused.StatusCode);
    }

    [Fact]
    public async Task Api_keys_are_managed_behind_the_licence_and_authenticate_requests()
    {
        // The API-key routes sit behind HasActiveLicense, which no licence here passes: the jobs run through
        // the MediatR requests the program registers.
        Assert.Equal(HttpStatusCode.Forbidden,
            (await gateway.Send(HttpMethod.Get, "/api/v1/ApiKey/generate", await gateway.Login())).StatusCode);

        // Generation and storage are separate requests: the key is generated first, then attached
        // to the administrator.
        var key = (await Mediate(new GenerateApiKeyCommandRequest())).ApiKey!;
        Assert.Equal(AddApiKeyCommandResponse.ResultType.Success,
            (await Mediate(new AddApiKeyCommandRequest { UserId = gateway.AdminId, ApiKey = key })).Result);
        // The stored key's id is looked up by user id, because the update and delete requests take
        // the id, not the key.
        var keyId = (await Mediate(new GetApiKeyIdCommandRequest { UserId = gateway.AdminId })).ApiKeyId!;

        // The key alone authenticates an ordinary route, with no JWT sent.
        Assert.Equal(HttpStatusCode.OK, (await gateway.Send(HttpMethod.Get, "/api/v1/Version", apiKey: key)).StatusCode);
        // Authentication by key does not get past the licence check.
        Assert.Equal(HttpStatusCode.Forbidden, (await gateway.Send(HttpMethod.Get, "/api/v1/ApiKey/generate", apiKey: key)).StatusCode);

        var newKey = (await Mediate(new GenerateApiKeyCommandRequest())).ApiKey!;
        Assert.Equal(UpdateApiKeyCommandResponse.ResultType.Success,
            (await Mediate(new UpdateApiKeyCommandRequest { Id = keyId, ApiKey = newKey })).Result);
        // Updating replaces the key: the old value stops working at once and the new one takes
        // over.
        Assert.Equal(HttpStatusCode.Unauthorized, (await gateway.Send(HttpMethod.Get, "/api/v1/Version", apiKey: key)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await gateway.Send(HttpMethod.Get, "/api/v1/Version", apiKey: newKey)).StatusCode);

        Assert.Equal(DeleteApiKeyCommandResponse.ResultType.Success, (await Mediate(new DeleteApiKeyCommandRequest { Id = keyId })).Result);
        // Deleting the key record revokes the current value.
        Assert.Equal(HttpStatusCode.Unauthorized, (await gateway.Send(HttpMethod.Get, "/api/v1/Version", apiKey: newKey)).StatusCode);
    }

    [Fact]
    public async Task Version_and_configuration_answer_authenticated_callers_only()
    {
        var jwt = await gateway.Login();
        Assert.Equal("1.0.0", (await Json(await gateway.Send(HttpMethod.Get, "/api/v1/Version", jwt)))["version"]!.GetValue<string>());
        // 128 × 1024 × 1024 = 134,217,728 bytes is the upload limit the configuration route
        // reports.
        Assert.Equal(128L * 1024 * 1024,
            (await Json(await gateway.Send(HttpMethod.Get, "/api/v1", jwt)))["fileSizeLimitInBytes"]!.GetValue<long>());

        // Both routes answer 401 to a request without credentials.
        Assert.Equal(HttpStatusCode.Unauthorized, (await gateway.Send(HttpMethod.Get, "/api/v1/Version")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await gateway.Send(HttpMethod.Get, "/api/v1")).StatusCode);
    }

    /// <summary>
    /// Resolves IMediator in a fresh service scope and sends the request there, so HTTP
    /// authentication and the licence policy are bypassed.
    /// </summary>
    private Task<T> Mediate<T>(IRequest<T> request) =>
        gateway.InScope(services => services.GetRequiredService<IMediator>().Send(request));

    /// <summary>
    /// The user listing wraps its rows in enumerateUsersDto.entries.
    /// </summary>
    private async Task<JsonArray> ListUsers(string jwt) =>
        (await Json(await gateway.Send(HttpMethod.Get, "/api/v1/users", jwt)))["enumerateUsersDto"]!["entries"]!.AsArray();

    /// <summary>
    /// Disposes the response in every case and fails the test on any status other than 200 before
    /// parsing; the null-forgiving operator assumes a non-null JSON body.
    /// </summary>
    private static async Task<JsonNode> Json(HttpResponseMessage response)
    {
        using (response)
        {
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
        }
    }
}
