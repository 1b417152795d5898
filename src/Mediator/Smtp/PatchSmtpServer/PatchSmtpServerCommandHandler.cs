/*
 * Applies a partial update to the stored SMTP configuration. It loads the configuration, copies
 * over every non-null field of the patch DTO, validates the merged result and saves it. A null
 * field means "leave unchanged", so a patch can touch any subset of fields. The sender address is
 * checked as soon as it is supplied, while SmtpHelper validates the whole merged record
 * afterwards. If the merged result is enabled, it must pass a live connection test before the
 * repository update runs. Database update exceptions are logged and turned into error responses.
 */
using Microsoft.AspNetCore.Http;
using Mddso.Common.Data.Repositories;
using MediatR;
using Jalridex.Mddso.Api.Mediator.Smtp.Helpers;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using Jalridex.Mddso.Api.Dtos.Settings;
using Jalridex.Mddso.Api.Models;
using Mddso.Common.Data.Entities;
using Jalridex.Mddso.Api.Mediator.Users.Helpers;
using Microsoft.EntityFrameworkCore;

namespace Jalridex.Mddso.Api.Mediator.Smtp.PatchSmtpServer;

public class PatchSmtpServerCommandHandler(
    ISmtpRepository smtpRepository,
    ISmtpConfigTester smtpConfigTester,
    IManagedAesFactory managedAesFactory,
    ILogger<PatchSmtpServerCommandHandler> logger
) : IRequestHandler<PatchSmtpServerCommandRequest, PatchSmtpServerCommandResponse>
{
    async public Task<PatchSmtpServerCommandResponse> Handle(PatchSmtpServerCommandRequest request, CancellationToken cancellationToken)
    {
        PatchSmtpDto patchSmtp = request.SmtpDto;
        // A patch can only modify an existing record; if none is stored, the request fails with
        // BadRequest and nothing is created.
        global::Mddso.Common.Data.Entities.Smtp? smtpConfig = await smtpRepository.GetSmtp(cancellationToken);
        if(smtpConfig is null)
        {
            return new PatchSmtpServerCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = ResponseKeys.BadRequest,
                ResponseMessage = "SMTP config does not exist"
            };
        }

        if(patchSmtp.Host is not null)
        {
            smtpConfig.Host = patchSmtp.Host;
        }
        if(patchSmtp.Port is not null)
        {
            // The cast is safe only because of the null check just above; the same pattern applies
            // to the other nullable value-type fields below.
            smtpConfig.Port = (int)patchSmtp.Port;
        }
        if(patchSmtp.SenderAddress is not null)
        {   
            // An invalid sender address ends the request before saving, even though earlier fields
            // have already been copied onto the loaded entity.
            if (!ValidateUserHelper.ValidateEmail(patchSmtp.SenderAddress))
            {
                return new PatchSmtpServerCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = ResponseKeys.BadRequest,
                    ResponseMessage = "SenderAddress is not valid"
                };
            }
            smtpConfig.SenderAddress = patchSmtp.SenderAddress;
        }
        if(patchSmtp.SenderName is not null)
        {
            smtpConfig.SenderName = patchSmtp.SenderName;
        }
        if(patchSmtp.Domain is not null)
        {
            smtpConfig.Domain = patchSmtp.Domain;
        }
        if(patchSmtp.BaseUrl is not null)
        {
            smtpConfig.BaseUrl = patchSmtp.BaseUrl;
        }
        if(patchSmtp.Username is not null)
        {
            smtpConfig.UserName = patchSmtp.Username;
        }
        if(patchSmtp.Password is not null)
        {
            // The password has three cases: null keeps the stored password, an empty or whitespace
            // value such as "" or "   " clears it, and any other value is encrypted before
            // storing.
            if(string.IsNullOrWhiteSpace(patchSmtp.Password)){
                smtpConfig.Password = string.Empty;
            }
            else
            {
                IManagedAes crypto = managedAesFactory.CreateManagedAes();
                string encryptedPassword = crypto.EncryptUtf8ToBase64(patchSmtp.Password);
                smtpConfig.Password = encryptedPassword;
            }
        }
        if(patchSmtp.SecureSocketOption is not null)
        {
            smtpConfig.SecureSocketOption = (SecureSocketOption)patchSmtp.SecureSocketOption;
        }
        if(patchSmtp.IgnoreCertWarnings is not null)
        {
            smtpConfig.IgnoreCertWarnings = (bool)patchSmtp.IgnoreCertWarnings;
        }
        if(patchSmtp.IsEnabled is not null)
        {
            smtpConfig.IsEnabled = (bool)patchSmtp.IsEnabled;
        }

        // Validation runs on the merged entity rather than on the patch, so a patch changing only
        // the port is still checked against the stored host and sender values. Any non-blank
        // message counts as failure.
        string? validationMessage = SmtpHelper.ValidateSmtp(smtpConfig);
        if(!string.IsNullOrWhiteSpace(validationMessage))
        {
            return new PatchSmtpServerCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = ResponseKeys.BadRequest,
                ResponseMessage = validationMessage
            };
        }

        // The connection test uses the patched values and only runs when the configuration is
        // enabled after merging. Disabling a server therefore saves without contacting it.
        if(smtpConfig.IsEnabled)
        {
            bool isConnectionSuccessful = await smtpConfigTester.TestSmtpConfig(smtpConfig);
            if(!isConnectionSuccessful)
            {
                return new PatchSmtpServerCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = ResponseKeys.InternalServerError,
                    ResponseMessage = "Unable to establish SMTP connection."
                };
            }
        }

        try{
            // A false return without an exception falls through to the generic error response
            // below.
            bool result = await smtpRepository.UpdateSmtp(smtpConfig, cancellationToken);
            if(result)
            {
                return new PatchSmtpServerCommandResponse
                {
                    Result = HandlerResponse.ResultType.Success,
                    ResponseKey = ResponseKeys.Success,
                    ResponseMessage = "Successful request"
                };
            }
            return new PatchSmtpServerCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = ResponseKeys.InternalServerError,
                ResponseMessage = "An unhandled error has occurred"
            };
            
        }catch(DbUpdateConcurrencyException ex)
        {
            // This catch must come before the DbUpdateException catch because
            // DbUpdateConcurrencyException derives from it; the reverse order would not compile.
            logger.LogError(ex, "Unable to update SMTP configuration for {smtpConfigId}", smtpConfig.Id);
            return new PatchSmtpServerCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = ResponseKeys.InternalServerError,
                ResponseMessage = "Unable to update SMTP configuration"
            };
        }
        catch(DbUpdateException ex)
        {
            // Any other database update failure gets the same response as a concurrency conflict,
            // so only the logged exception tells the two apart.
            logger.LogError(ex, "Unable to update SMTP configuration for {smtpConfigId}", smtpConfig?.Id);
            return new PatchSmtpServerCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = ResponseKeys.InternalServerError, 
                ResponseMessage = "Unable to update SMTP configuration"
            };
        }
    }
}

public class PatchSmtpServerCommandResponse : HandlerResponse;
