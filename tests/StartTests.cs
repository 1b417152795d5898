/*
 * Checks that an anonymous route answers 200 while a protected route refuses an unauthenticated
 * client with 401.
 */
using System.Net;

namespace Jalridex.Mddso.Api.Tests;

[Collection(GatewayCollection.Name)]
public sealed class StartTests(GatewayFixture gateway)
{
    [Fact]
    public async Task Anonymous_routes_are_served_and_protected_ones_refused()
    {
        var ocm = await gateway.Client.GetAsync("/api/v1/Ocm");
        Assert.Equal(HttpStatusCode.OK, ocm.StatusCode);

        var version = await gateway.Client.GetAsync("/api/v1/Version");
        Assert.Equal(HttpStatusCode.Unauthorized, version.StatusCode);
    }
}
