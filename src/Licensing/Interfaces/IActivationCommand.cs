using Jalridex.Mddso.Api.Models.Licensing;

namespace Jalridex.Mddso.Api.Licensing.Interfaces;

/// <summary>
/// Activates a licence, online or offline.
/// </summary>
public interface IActivationCommand : ICommand<ActivationResultDto>
{
}
