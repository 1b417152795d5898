using Jalridex.Mddso.Api.Models.Licensing;

namespace Jalridex.Mddso.Api.Licensing.Interfaces;

/// <summary>
/// Deactivates the stored licence.
/// </summary>
public interface IDeactivationCommand : ICommand<DeactivationResultDto>
{
}
