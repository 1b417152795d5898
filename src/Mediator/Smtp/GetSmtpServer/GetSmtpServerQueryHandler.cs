/*
 * Returns the stored SMTP configuration through MediatR, with no validation or transformation.
 */
using Microsoft.AspNetCore.Http;
using Mddso.Common.Data.Repositories;
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Smtp.GetSmtpServer;

public class GetSmtpServerQueryHandler(
    ISmtpRepository smtpRepository
) : IRequestHandler<GetSmtpServerQueryRequest, GetSmtpServerQueryResponse>
{
    async public Task<GetSmtpServerQueryResponse> Handle(GetSmtpServerQueryRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The null-forgiving operator only silences a compiler warning. If the repository yields
        // null, the response is still Success with Smtp left null.
        var smtpConfig = await smtpRepository.GetSmtp(cancellationToken)!;
        return new GetSmtpServerQueryResponse
        {
            Smtp = smtpConfig,
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request"
        };
    }
}

public class GetSmtpServerQueryRequest : IRequest<GetSmtpServerQueryResponse>;

public class GetSmtpServerQueryResponse : HandlerResponse
{
    /// <summary>
    /// Null when no configuration is stored. The query response carries the full entity, including
    /// the Password field as stored.
    /// </summary>
    public global::Mddso.Common.Data.Entities.Smtp? Smtp { get; init; }
}
