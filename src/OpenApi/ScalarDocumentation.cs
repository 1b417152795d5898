/*
 * Returns the fixed Markdown introduction shown at the top of the API reference page.
 */
namespace Jalridex.Mddso.Api.OpenApi;

internal static class ScalarDocumentation
{
    public static string GetApiDescription()
    {
        // The raw string literal strips the closing delimiter's indentation from every line, so
        // headings start at column zero. The text tells readers how to get a bearer token and send
        // it in the Authorization header, where endpoints are served, and that tokens expire.
        return """
            ## Authentication
            This section of the user guide describes how you can programmatically
            interact with the MetaDefender Software Supply Chain REST API. Below are some
            common tasks that can be done using the available REST APIs:
              - Authenticate to obtain a JSON Web Token(JWT)
              - Start or stop a process(scan)
              - Add / remove service units
              
            ## About this REST API
              
            The exposed endpoint is located by default at **http(s)://mdssc-server/api/** (for example, the authentication endpoint is available at **http(s)://mdssc-server/api/user/authenticate**). All requests are handled by the NGINX web server before being proxied to the backend API Gateway service.  
              
            All endpoints perform authentication and authorization checks. For these checks to succeed, a valid token should be presented in the Authorization header in the form of Bearer<JWT token>.  
              
            Please note that all issued tokens have a timestamp and signature associated in order to prevent long-term usage without re - authentication. The lifespan of the token is currently set to 60 minutes, meaning you will have to request a new token before it expires in order to avoid error responses.
            ## Useful links

             - [MetaDefender Software Supply Chain Documentation](https://docs.example/supply-chain)

             - [Scalar UI Documentation](https://guides.scalar.com/scalar/scalar-api-references/getting-started)

            """;
    }
}
