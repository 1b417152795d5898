namespace Mddso.Common.Events.ApiKey;

/// <summary>
/// Which field an API-key lookup matches on.
/// </summary>
public enum ApiKeyQueryType
{
    Id = 0,
    Value = 1,
    ApiKey = 2,
    UserId = 3
}
