/*
 * Extension method that copies a user composite's id, user name, full name, email and role into a
 * new UserDto.
 */
using Mddso.Common.Data.Composites;
using Jalridex.Mddso.Api.Dtos.Users;

namespace Jalridex.Mddso.Api.Helpers;

internal static class UserConverter
{
    public static UserDto ConvertToDto(this UserComposite item) => new()
    {
        UserId = item.Id,
        Username = item.UserName,
        FullName = item.FullName,
        Email = item.Email,
        Role = item.Role
    };
}
