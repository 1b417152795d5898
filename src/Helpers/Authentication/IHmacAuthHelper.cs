using Microsoft.Extensions.Logging;
using Jalridex.Mddso.Api.Constants.Auth;

namespace Jalridex.Mddso.Api.Helpers.Authentication;

/// <summary>
/// Interface to handle HMAC auth processes.
/// </summary>
public interface IHmacAuthHelper
{
    /// <summary>
    /// Verifies the request signature on the backend to validate the payload.
    /// </summary>
    /// <param name="secretKey">Cross domain secret.</param>
    /// <param name="bodyContent">Raw request payload.</param>
    /// <param name="signatureHeader">HMAC signature from the request header.</param>
    /// <param name="logger">Logger used during verification.</param>
    /// <returns>True or false.</returns>
    bool VerifyBodySignature(
        string secretKey,
        byte[] bodyContent,
        string signatureHeader,
        ILogger logger);
}
