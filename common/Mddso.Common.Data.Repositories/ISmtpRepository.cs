using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// The single SMTP configuration.
/// </summary>
public interface ISmtpRepository
{
    /// <summary>
    /// The stored configuration, or null.
    /// </summary>
    Task<Smtp?> GetSmtp(CancellationToken cancellationToken = default);

    /// <summary>
    /// Stores the configuration in place of any earlier one.
    /// </summary>
    Task<bool> UpdateSmtp(Smtp smtp, CancellationToken cancellationToken = default);
}
