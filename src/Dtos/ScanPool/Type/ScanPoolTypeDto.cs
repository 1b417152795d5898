/*
 * Scan pool kinds; MdCore is 0, so it is the default value.
 */
namespace Jalridex.Mddso.Api.Dtos.ScanPool.Type;

[Serializable]
public enum ScanPoolTypeDto
{
    MdCore,
    MdCloud
}
