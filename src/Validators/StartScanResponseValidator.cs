/*
 * FluentValidation rules for a start-scan RPC reply. A reply is accepted only when it is present,
 * has a non-empty ScanId and reports a SUCCESS result.
 */
using FluentValidation;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus.Events.Scan.StartScan;

namespace Jalridex.Mddso.Api.Validators;

public class StartScanResponseValidator : AbstractValidator<StartScanRpcResponse>
{
    public StartScanResponseValidator()
    {
        RuleFor(x => x).NotNull().WithMessage("StartScanRpcResponse must not be null.");
        RuleFor(x => x.ScanId).NotEmpty().WithMessage("ScanId must not be empty.");
        // The failure message includes the reply's own ResponseMessage, so the remote reason
        // reaches the caller.
        RuleFor(x => x.Result)
            .Equal(RpcResponse.ResultType.SUCCESS)
            .WithMessage(r => "The scan start operation was not successful. Reason: " + r.ResponseMessage);
    }
}
