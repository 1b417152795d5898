namespace Jalridex.Mddso.Api.Mediator.Smtp.Helpers
{
    using System.Threading;

    using Jalridex.Mddso.Api.Dtos.Settings;
    using Jalridex.Mddso.Api.Models;

    /// <summary>
    /// Checks an SMTP DTO before it is saved; the result is returned synchronously even though a
    /// token is accepted.
    /// </summary>
    public interface IValidateSmtpServerHelper
    {
        /// <summary>
        /// Validates SMTP server configuration.
        /// </summary>
        /// <param name="smtp">SMTP configuration object.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Validation result</returns>
        ValidationResult Validate(SmtpDto smtp, CancellationToken cancellationToken = default);
    }
}
