/*
 * Declares one asynchronous operation that returns a secret as a string.
 */
namespace Jalridex.Mddso.Api.Authentication;

public interface ISecretManager
{
    Task<string> GetSecretAsync();
}
