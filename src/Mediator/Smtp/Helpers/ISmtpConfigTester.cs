/*
 * Declares an asynchronous yes-or-no test of an Smtp entity configuration.
 */
namespace Jalridex.Mddso.Api.Mediator.Smtp.Helpers;

using global::Mddso.Common.Data.Entities;

public interface ISmtpConfigTester
{
    Task<bool> TestSmtpConfig(Smtp smtpConfig, CancellationToken cancellationToken = default);
}
