/*
 * Scan kinds with implicit values 0 to 2 in declaration order.
 */
namespace Jalridex.Mddso.Api.Dtos.Scan.Type;

[Serializable]
public enum ScanTypeDto
{
    Instant,
    Scheduled,
    RealTime,
}
