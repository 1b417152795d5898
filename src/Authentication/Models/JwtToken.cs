/*
 * Serializable holder for a token string that must be set at initialization.
 */
using System;

namespace Jalridex.Mddso.Api.Authentication.Models;

[Serializable]
public sealed class JwtToken
{
    public required string Token { get; init; }
}
