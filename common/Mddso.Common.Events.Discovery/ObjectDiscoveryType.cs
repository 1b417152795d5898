namespace Mddso.Common.Events.Discovery;

/// <summary>
/// What triggered the discovery of an object.
/// </summary>
public enum ObjectDiscoveryType
{
    Unknown = 0,
    WebHook = 1,
    Scheduled = 2,
    Manual = 3
}
