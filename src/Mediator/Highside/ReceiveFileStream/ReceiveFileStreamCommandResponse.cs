/*
 * Response type for the receive-file-stream command; it adds no members to HandlerResponse.
 */
using Microsoft.AspNetCore.Mvc;

namespace Jalridex.Mddso.Api.Mediator.Highside.ReceiveFileStream;

public class ReceiveFileStreamCommandResponse : HandlerResponse
{
    public ReceiveFileStreamCommandResponse() { }
}
