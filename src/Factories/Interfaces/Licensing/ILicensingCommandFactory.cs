using Jalridex.Mddso.Api.Licensing.Interfaces;
using Jalridex.Mddso.Api.Models.Licensing;

namespace Jalridex.Mddso.Api.Factories.Interfaces.Licensing;

/// <summary>
/// Interface for licensing commands factory.
/// </summary>
public interface ILicensingCommandFactory
{
    /// <summary>
    /// Handles creation of new IActivationCommand for when online activation is requested.
    /// </summary>
    /// <param name="onlineActivationParameters">Parameters for online activation.</param>
    /// <returns>IActivationCommand.</returns>
    public IActivationCommand OnlineActivationCommand(OnlineActivationDto onlineActivationParameters);

    /// <summary>
    /// Handles creation of new IActivationCommand for when offline activation is requested.
    /// </summary>
    /// <param name="offlineActivationParameters">Parameters for offline activation.</param>
    /// <returns>IActivationCommand.</returns>
    public IActivationCommand OfflineActivationCommand(OfflineActivationDto offlineActivationParameters);


    /// <summary>
    /// Handles creation of new IDeactivationCommand for when a license deactivation is requested.
    /// </summary>
    /// <returns>IDeactivationCommand.</returns>
    public IDeactivationCommand DeactivationCommand();

    /// <summary>
    /// Handles creation of new IGetLicenseCommand for getting and validating the stored license.
    /// </summary>
    /// <returns>IGetLicenseCommand.</returns>
    public IGetLicenseCommand GetLicenseCommand();

    /// <summary>
    /// Handles creation of new IGetCurrentDeploymentIdCommand for current deployment Id getting
    /// </summary>
    /// <returns> IGetCurrentDeploymentIdCommand</returns>
    public IGetCurrentDeploymentIdCommand GetCurrentDeploymentIdCommand();
}
