using Jalridex.Mddso.Api.Factories.Interfaces.Licensing;
using Jalridex.Mddso.Api.Licensing.Classes;
using Jalridex.Mddso.Api.Licensing.Interfaces;
using Jalridex.Mddso.Api.Models.Licensing;

namespace Jalridex.Mddso.Api.Factories.Classes;

/// <summary>
/// Builds licensing commands, taking their services from the container the factory was resolved from.
/// </summary>
internal sealed class LicensingCommandFactory : ILicensingCommandFactory
{
    private readonly IServiceProvider serviceProvider;

    public LicensingCommandFactory(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
    }

    /// <inheritdoc/>
    public IActivationCommand OnlineActivationCommand(OnlineActivationDto onlineActivationParameters)
        => ActivatorUtilities.CreateInstance<OnlineActivationCommand>(serviceProvider, onlineActivationParameters);

    /// <inheritdoc/>
    public IActivationCommand OfflineActivationCommand(OfflineActivationDto offlineActivationParameters)
        => ActivatorUtilities.CreateInstance<OfflineActivationCommand>(serviceProvider, offlineActivationParameters);

    /// <inheritdoc/>
    public IDeactivationCommand DeactivationCommand()
        => ActivatorUtilities.CreateInstance<DeactivationCommand>(serviceProvider);

    /// <inheritdoc/>
    public IGetLicenseCommand GetLicenseCommand()
        => ActivatorUtilities.CreateInstance<GetLicenseCommand>(serviceProvider);

    /// <inheritdoc/>
    public IGetCurrentDeploymentIdCommand GetCurrentDeploymentIdCommand()
        => ActivatorUtilities.CreateInstance<GetCurrentDeploymentIdCommand>(serviceProvider);
}
