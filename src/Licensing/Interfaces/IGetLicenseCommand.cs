using Jalridex.Mddso.Api.Models.Licensing;

namespace Jalridex.Mddso.Api.Licensing.Interfaces;

/// <summary>
/// Reads and validates the stored licence.
/// </summary>
public interface IGetLicenseCommand : ICommand<GetLicenseResultDto>
{
}
