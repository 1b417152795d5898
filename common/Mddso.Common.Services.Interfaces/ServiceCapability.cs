namespace Mddso.Common.Services.Interfaces;

/// <summary>
/// A kind of work a service can take on; services advertise their capabilities for address discovery.
/// </summary>
public enum ServiceCapability
{
    Scan = 0,
    Cdr = 1,
    ProcessFile = 2,
    ProcessLargeFile = 3
}
