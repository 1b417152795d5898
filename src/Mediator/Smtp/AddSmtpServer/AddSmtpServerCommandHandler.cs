/*
 * Handles a request to add an SMTP server configuration. It validates the incoming DTO, encrypts
 * any supplied password, and builds a new Smtp entity with a fresh Guid id. If the entity is
 * enabled, it runs a live connection test before saving. The entity is then stored through the
 * repository's UpdateSmtp call. Validation failures, failed connection tests and an unsuccessful
 * save each return an Error response, and only the last of these is logged.
 */
using Microsoft.AspNetCore.Http;
using Mddso.Common.Data.Repositories;
using MediatR;
using Jalridex.Mddso.Api.Mediator.Smtp.Helpers;
using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Entities;
using Jalridex.Mddso.Api.Models;
using jalridex.mdss.database.common;

namespace Jalridex.Mddso.Api.Mediator.Smtp.AddSmtpServer;

public class AddSmtpServerCommandHandler(
    IValidateSmtpServerHelper validateSmtpServerHelper,
    ISmtpRepository smtpRepository,
    ISmtpConfigTester smtpConfigTester,
    IManagedAesFactory managedAesFactory,
    ILogger<AddSmtpServerCommandHandler> logger
) : IRequestHandler<AddSmtpServerCommandRequest, AddSmtpServerCommandResponse>
{
    async public Task<AddSmtpServerCommandResponse> Handle(AddSmtpServerCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The helper collects every failing rule, and ErrorMessage carries that text back to the
        // caller unchanged, so nothing is encrypted or stored for invalid input.
        ValidationResult valid = validateSmtpServerHelper.Validate(request.SmtpDto, cancellationToken);
        if (!valid.IsValid)
        {
            return new AddSmtpServerCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = valid.ErrorMessage
            };
        }

        // A missing or whitespace-only password is stored as an empty string rather than being
        // encrypted, so a server without credentials keeps Password empty.
        string password = "";
        if (!string.IsNullOrWhiteSpace(request.SmtpDto.Password))
        {
            var crypto = managedAesFactory.CreateManagedAes();
            password = crypto.EncryptUtf8ToBase64(request.SmtpDto.Password);
        }


        // The global:: prefix is needed because inside this namespace the bare name Smtp would
        // resolve to the Jalridex.Mddso.Api.Mediator.Smtp namespace instead of the entity type.
        var smtp = new global::Mddso.Common.Data.Entities.Smtp
        {
            // Null host, sender address and sender name fall back to empty strings, though
            // validation above has already rejected empty host and sender fields.
            Id = Guid.NewGuid().ToString(),
            Host = request.SmtpDto.Host ?? string.Empty,
            Port = request.SmtpDto.Port,
            SenderAddress =  request.SmtpDto.SenderAddress ?? string.Empty,
            SenderName = request.SmtpDto.SenderName ?? string.Empty,
            Domain = request.SmtpDto.Domain,
            BaseUrl = request.SmtpDto.BaseUrl,
            UserName = request.SmtpDto.Username,
            Password = password,
            SecureSocketOption = request.SmtpDto.SecureSocketOption,
            IgnoreCertWarnings = request.SmtpDto.IgnoreCertWarnings,
            IsEnabled = request.SmtpDto.IsEnabled
        };

        // A disabled configuration is saved without any connection attempt, so it can be stored
        // while the server is unreachable.
        if(smtp.IsEnabled)
        {
            bool isConnectionSuccessful = await smtpConfigTester.TestSmtpConfig(smtp, cancellationToken);
            if (!isConnectionSuccessful)
            {
                return new AddSmtpServerCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "Unable to establish SMTP connection."
                };
            }
        }

        // A false result, as opposed to an exception, leads to the logged error response below.
        bool result = await smtpRepository.UpdateSmtp(smtp, cancellationToken);
        if(result)
        {
            return new AddSmtpServerCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_SUCCESS",
                ResponseMessage = "Successful request"
            };
        }
        logger.LogError("Unable to update SMTP configuration.");
        return new AddSmtpServerCommandResponse
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            ResponseMessage = "Unable to update SMTP configuration."
        };
    }
}

public class AddSmtpServerCommandResponse : HandlerResponse;
