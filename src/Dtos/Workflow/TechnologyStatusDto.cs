/*
 * Technology states; Unknown is 0, so an unset value reads as Unknown.
 */
namespace Jalridex.Mddso.Api.Dtos.Workflow;


public enum TechnologyStatusDto
{
    Unknown,
    Disabled,
    Enabled,
}
