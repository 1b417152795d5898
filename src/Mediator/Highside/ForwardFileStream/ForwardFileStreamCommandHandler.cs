/*
 * Forwards an incoming request body to internal consumers through an in-memory pipe. It registers
 * the pipe's reader under the transmission id, publishes the bundle event, and then copies the
 * body into the pipe's writer. A static semaphore, shared by every handler instance, caps how many
 * transfers run at once; it is released in the outer finally on every exit. Each path through the
 * copy completes the writer, with the exception on failure or plainly at end of body, so the
 * registered reader sees either end-of-stream or the fault.
 */
using System.Buffers;
using System.IO.Pipelines;
using Mddso.Common.Classes;
using Mddso.Common.Services.Interfaces;
using Microsoft.Extensions.Logging;
using Jalridex.Mddso.Api.Helpers.Services;
using HandlerResponse = Jalridex.Mddso.Api.Mediator.HandlerResponse;
// ReSharper disable InconsistentNaming

namespace Jalridex.Mddso.Api.Mediator.Highside.ForwardFileStream;

public class ForwardFileStreamCommandResponse : HandlerResponse;

public class ForwardFileStreamCommandHandler(
    ICommonEventBusService eventBusService,
    IIncomingFileStreamRegistry fileStreamRegistry,
    ILogger<ForwardFileStreamCommandHandler> logger)
    : IRequestHandler<ForwardFileStreamCommand, ForwardFileStreamCommandResponse>
{
    /// <summary>
    /// Used both as the rented buffer size and as the unit for the pipe's backpressure thresholds.
    /// </summary>
    private const int BufferSize = 131116;

    // Limits how many incoming pass-through streams can be in-flight simultaneously.
    // Each stream holds a rented 131 KB buffer for its lifetime, so this caps peak memory use.
    private static readonly SemaphoreSlim
        Semaphore = new(CommonEnvironmentVariables.InternalFileTransferConcurrencyLimit,
            CommonEnvironmentVariables.InternalFileTransferConcurrencyLimit);

    public async Task<ForwardFileStreamCommandResponse> Handle(ForwardFileStreamCommand request,
        CancellationToken cancellationToken)
    {
        // The wait sits outside the try, so if it is cancelled it throws before a permit is taken
        // and Release is never called for it.
        await Semaphore.WaitAsync(cancellationToken);
        try
        {
            // Explicit finite backpressure limits (2 × BufferSize) are used for the pipe.
            // ReadAsync drains whatever is available immediately.
            var pipe = new Pipe(new PipeOptions(
                pauseWriterThreshold: BufferSize * 2,
                resumeWriterThreshold: BufferSize));
            // Registering before the event is published means the reader is already in the
            // registry when the event goes out; the handle is disposed asynchronously when the
            // method exits.
            await using var handle = fileStreamRegistry.Register(
                request.TransmissionId, pipe.Reader, request.FileInfo);

            try
            {
                await eventBusService.PublishCrossDomainBundleReceivedEvent(request.BundleEvent,
                    cancellationToken);
            }
            catch (Exception ex)
            {
                logger.LogError(ex,
                    "Failed to publish CrossDomainBundleReceivedEvent for transmission '{TransmissionId}'.",
                    request.TransmissionId);
                // Completing the writer with the exception lets whoever reads the registered pipe
                // see the failure instead of waiting for data.
                await pipe.Writer.CompleteAsync(ex);
                return new ForwardFileStreamCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage =
                        "Internal services could not be notified of the incoming file transfer."
                };
            }

            // Copy the HTTP body into the pipe.
            var bodyBuffer = ArrayPool<byte>.Shared.Rent(BufferSize);

            try
            {
                while (true)
                {
                    // A read may return fewer bytes than the buffer holds; zero means the body has
                    // ended.
                    int bytesRead = await request.Body.ReadAsync(bodyBuffer, cancellationToken);
                    if (bytesRead == 0)
                    {
                        break;
                    }

                    // Only the bytes actually read are written, and Write copies them into pipe
                    // memory, so the buffer can be reused on the next pass.
                    pipe.Writer.Write(bodyBuffer.AsSpan(0, bytesRead));
                    // This await is where backpressure applies: it waits while the reader is past
                    // the pause threshold.
                    var flush = await pipe.Writer.FlushAsync(cancellationToken);

                    // If the consumer has completed the reader, stop writing and report the interruption
                    if (flush.IsCompleted)
                    {
                        logger.LogWarning(
                            "Pipe reader completed before body was fully consumed for transmission '{TransmissionId}'.",
                            request.TransmissionId);
                        // The writer is completed without an exception here, because the reader
                        // side has already finished.
                        await pipe.Writer.CompleteAsync();
                        return new ForwardFileStreamCommandResponse
                        {
                            Result = HandlerResponse.ResultType.Error,
                            ResponseMessage = "The file stream was interrupted before completion."
                        };
                    }
                }

                // Graceful EOF — complete the writer so the consuming service sees end-of-stream
                await pipe.Writer.CompleteAsync();
            }
            catch (OperationCanceledException)
            {
                // The writer is faulted with a cancellation so the reader stops, and the rethrow
                // lets the cancellation reach the caller; the outer finally still releases the
                // semaphore.
                await pipe.Writer.CompleteAsync(new OperationCanceledException());
                throw;
            }
            catch (Exception ex)
            {
                logger.LogError(ex,
                    "Error draining file stream body for transmission '{TransmissionId}'.",
                    request.TransmissionId);
                await pipe.Writer.CompleteAsync(ex);
                return new ForwardFileStreamCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage = "An error occurred while receiving the file stream."
                };
            }
            finally
            {
                // Runs after every return inside the try as well, so the buffer goes back to the
                // pool on each path.
                ArrayPool<byte>.Shared.Return(bodyBuffer);
            }

            // Reached only when the copy loop ended at end of body and the writer was completed
            // normally.
            return new ForwardFileStreamCommandResponse { Result = HandlerResponse.ResultType.Success };
        }
        finally
        {
            Semaphore.Release();
        }
    }
}
