// Stand-in for the maker's event-bus library (jalridex.mdss.eventbus.common): the bus on RabbitMQ (RabbitMQ.Client 7).
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using RabbitMQ.Client.Exceptions;

namespace jalridex.mdss.eventbus.common;

/// <summary>
/// IEventBus on one RabbitMQ connection. Messages are JSON (System.Text.Json, property names as
/// declared) of the message's concrete type. RPC requests carry ReplyTo (this bus's own reply
/// queue) and a CorrelationId; the reply is matched back by that id.
/// </summary>
internal sealed class RabbitMqEventBus : IEventBus, IAsyncDisposable
{
    private const int PreconditionFailed = 406;
    private const string JsonContentType = "application/json";

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        NumberHandling = JsonNumberHandling.AllowReadingFromString
    };

    private static readonly QueueOptions DefaultQueueOptions = new();

    private readonly EventBusConfig config;
    private readonly ILogger logger;
    private readonly IConnection connection;
    private readonly SemaphoreSlim publishLock = new(1, 1);
    private readonly ConcurrentDictionary<string, TaskCompletionSource<byte[]>> pendingReplies = new();
    private readonly ConcurrentDictionary<string, bool> declaredRoutes = new();
    private readonly ConcurrentBag<IChannel> consumerChannels = [];
    private readonly CancellationTokenSource lifetime = new();
    private readonly string replyQueueName = $"rpc_reply_{Guid.NewGuid():N}";
    private IChannel publishChannel;
    private IChannel? replyChannel;

    private RabbitMqEventBus(EventBusConfig config, ILogger logger, IConnection connection, IChannel publishChannel)
    {
        this.config = config;
        this.logger = logger;
        this.connection = connection;
        this.publishChannel = publishChannel;
    }

    /// <summary>
    /// Opens the connection (retrying while the broker is unreachable) and the reply queue.
    /// </summary>
    internal static async Task<RabbitMqEventBus> Connect(EventBusConfig config, ILogger logger,
        CancellationToken cancellationToken)
    {
        var factory = new ConnectionFactory
        {
            Uri = new Uri(config.Url),
            ClientProvidedName = config.ClientName,
            AutomaticRecoveryEnabled = true,
            TopologyRecoveryEnabled = true
        };

        IConnection? connection = null;
        for (var attempt = 1; connection is null; attempt++)
        {
            try
            {
                connection = await factory.CreateConnectionAsync(cancellationToken);
            }
            catch (BrokerUnreachableException e) when (attempt < config.ConnectAttempts)
            {
                var delay = TimeSpan.FromSeconds(2 * attempt);
                logger.LogWarning(e, "Event bus: broker at {Host}:{Port} unreachable (attempt {Attempt}), retrying in {Delay}",
                    factory.HostName, factory.Port, attempt, delay);
                await Task.Delay(delay, cancellationToken);
            }
        }

        var publishChannel = await connection.CreateChannelAsync(cancellationToken: cancellationToken);
        var bus = new RabbitMqEventBus(config, logger, connection, publishChannel);
        await bus.StartReplyConsumer(cancellationToken);
        logger.LogInformation("Event bus connected to {Host}:{Port}{VirtualHost}", factory.HostName, factory.Port,
            factory.VirtualHost);
        return bus;
    }

    public async Task Publish<TMessage>(TMessage message, EventBusOptions options,
        CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage
    {
        ArgumentNullException.ThrowIfNull(message);
        await EnsureRoute(options, cancellationToken);

        var properties = CreateProperties(message);
        await PublishRaw(options.Exchange, options.RoutingKey, properties, Serialize(message), cancellationToken);
    }

    public async Task<TResponse> PublishRpc<TMessage, TResponse>(TMessage message, EventBusOptions options,
        CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage
        where TResponse : RpcResponse, new()
    {
        ArgumentNullException.ThrowIfNull(message);
        await EnsureRoute(options, cancellationToken);

        var timeout = options.RpcTimeout ?? config.RpcTimeout;
        var correlationId = Guid.NewGuid().ToString("N");
        var reply = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
        pendingReplies[correlationId] = reply;

        try
        {
            var properties = CreateProperties(message);
            properties.CorrelationId = correlationId;
            properties.ReplyTo = replyQueueName;
            // A request nobody picked up in time is dropped by the broker instead of being
            // answered after the caller has given up.
            properties.Expiration = ((long)timeout.TotalMilliseconds).ToString(CultureInfo.InvariantCulture);

            await PublishRaw(options.Exchange, options.RoutingKey, properties, Serialize(message), cancellationToken);

            byte[] body;
            try
            {
                body = await reply.Task.WaitAsync(timeout, cancellationToken);
            }
            catch (TimeoutException)
            {
                logger.LogWarning("Event bus: no reply to {MessageType} on {Exchange}/{RoutingKey} within {Timeout}",
                    message.GetType().Name, options.Exchange, options.RoutingKey, timeout);
                return ErrorResponse<TResponse>(RpcResponse.ResultType.Error, "EVENT_BUS_RPC_TIMEOUT",
                    $"No reply to {message.GetType().Name} on '{options.Exchange}/{options.RoutingKey}' within {timeout.TotalSeconds:0} s.");
            }

            try
            {
                return JsonSerializer.Deserialize<TResponse>(body, JsonOptions)
                       ?? throw new JsonException("The reply was empty.");
            }
            catch (JsonException e)
            {
                logger.LogError(e, "Event bus: unreadable reply to {MessageType} as {ResponseType}",
                    message.GetType().Name, typeof(TResponse).Name);
                return ErrorResponse<TResponse>(RpcResponse.ResultType.InternalError, "EVENT_BUS_RPC_UNREADABLE_REPLY",
                    $"The reply to {message.GetType().Name} could not be read: {e.Message}");
            }
        }
        finally
        {
            pendingReplies.TryRemove(correlationId, out _);
        }
    }

    public Task Subscribe<TMessage>(EventBusOptions options, Func<TMessage, CancellationToken, Task> callback,
        CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage
    {
        ArgumentNullException.ThrowIfNull(callback);
        return StartConsumer(options, async (channel, delivery) =>
        {
            try
            {
                var message = JsonSerializer.Deserialize<TMessage>(delivery.Body.Span, JsonOptions)
                              ?? throw new JsonException("The message was empty.");
                await callback(message, lifetime.Token);
            }
            catch (Exception e) when (!lifetime.IsCancellationRequested)
            {
                logger.LogError(e, "Event bus: handling {MessageType} from {Queue} failed", typeof(TMessage).Name,
                    options.QueueName);
            }
        }, cancellationToken);
    }

    public Task SubscribeRpc<TMessage, TResponse>(EventBusOptions options,
        Func<TMessage, CancellationToken, Task<TResponse>> callback,
        CancellationToken cancellationToken = default)
        where TMessage : EventBusInternalMessage
        where TResponse : RpcResponse
    {
        ArgumentNullException.ThrowIfNull(callback);
        return StartConsumer(options, async (channel, delivery) =>
        {
            RpcResponse response;
            try
            {
                TMessage message;
                try
                {
                    message = JsonSerializer.Deserialize<TMessage>(delivery.Body.Span, JsonOptions)
                              ?? throw new JsonException("The request was empty.");
                }
                catch (JsonException e)
                {
                    logger.LogError(e, "Event bus: unreadable {MessageType} request on {Queue}", typeof(TMessage).Name,
                        options.QueueName);
                    response = new RpcResponse
                    {
                        Result = RpcResponse.ResultType.BadRequest,
                        ResponseKey = "EVENT_BUS_RPC_UNREADABLE_REQUEST",
                        ResponseMessage = $"The {typeof(TMessage).Name} request could not be read: {e.Message}"
                    };
                    await Reply(delivery, response);
                    return;
                }

                response = await callback(message, lifetime.Token) ?? new RpcResponse
                {
                    Result = RpcResponse.ResultType.InternalError,
                    ResponseMessage = $"The {typeof(TMessage).Name} handler returned no response."
                };
            }
            catch (Exception e) when (!lifetime.IsCancellationRequested)
            {
                logger.LogError(e, "Event bus: handling {MessageType} request from {Queue} failed",
                    typeof(TMessage).Name, options.QueueName);
                response = new RpcResponse
                {
                    Result = RpcResponse.ResultType.InternalError,
                    ResponseKey = "EVENT_BUS_RPC_HANDLER_FAILED",
                    ResponseMessage = e.Message
                };
            }

            await Reply(delivery, response);
        }, cancellationToken);
    }

    public async ValueTask DisposeAsync()
    {
        await lifetime.CancelAsync();
        foreach (var channel in consumerChannels)
        {
            await CloseQuietly(channel);
        }

        if (replyChannel is not null)
        {
            await CloseQuietly(replyChannel);
        }

        await CloseQuietly(publishChannel);
        try
        {
            await connection.CloseAsync();
        }
        catch (Exception e)
        {
            logger.LogDebug(e, "Event bus: closing the connection failed");
        }

        connection.Dispose();
        foreach (var pending in pendingReplies.Values)
        {
            pending.TrySetCanceled();
        }
    }

    private async Task StartReplyConsumer(CancellationToken cancellationToken)
    {
        replyChannel = await connection.CreateChannelAsync(cancellationToken: cancellationToken);
        await replyChannel.QueueDeclareAsync(replyQueueName, durable: false, exclusive: true, autoDelete: true,
            cancellationToken: cancellationToken);

        var consumer = new AsyncEventingBasicConsumer(replyChannel);
        consumer.ReceivedAsync += (_, delivery) =>
        {
            var correlationId = delivery.BasicProperties.CorrelationId;
            if (correlationId is not null && pendingReplies.TryRemove(correlationId, out var pending))
            {
                pending.TrySetResult(delivery.Body.ToArray());
            }
            else
            {
                logger.LogDebug("Event bus: dropped a reply nobody waits for (correlation id {CorrelationId})",
                    correlationId);
            }

            return Task.CompletedTask;
        };
        await replyChannel.BasicConsumeAsync(replyQueueName, autoAck: true, consumer, cancellationToken);
    }

    /// <summary>
    /// Declares the route on a channel of its own and consumes the queue; each delivery is acked
    /// after the handler has run.
    /// </summary>
    private async Task StartConsumer(EventBusOptions options, Func<IChannel, BasicDeliverEventArgs, Task> handle,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(options);
        cancellationToken.ThrowIfCancellationRequested();

        var channel = await DeclareRoute(options, config.ConsumerConcurrency, cancellationToken);
        await channel.BasicQosAsync(0, (ushort)(config.ConsumerConcurrency * 2), false, cancellationToken);

        var consumer = new AsyncEventingBasicConsumer(channel);
        consumer.ReceivedAsync += async (_, delivery) =>
        {
            try
            {
                await handle(channel, delivery);
            }
            finally
            {
                if (channel.IsOpen)
                {
                    await channel.BasicAckAsync(delivery.DeliveryTag, multiple: false);
                }
            }
        };
        await channel.BasicConsumeAsync(options.QueueName, autoAck: false, consumer, cancellationToken);
        consumerChannels.Add(channel);
        declaredRoutes.TryAdd(RouteKey(options), true);
        logger.LogInformation("Event bus: consuming {Queue} ({Exchange}/{RoutingKey})", options.QueueName,
            options.Exchange, options.RoutingKey);
    }

    private async Task Reply(BasicDeliverEventArgs request, RpcResponse response)
    {
        var replyTo = request.BasicProperties.ReplyTo;
        if (string.IsNullOrEmpty(replyTo))
        {
            return;
        }

        var properties = new BasicProperties
        {
            ContentType = JsonContentType,
            CorrelationId = request.BasicProperties.CorrelationId,
            Type = response.GetType().FullName,
            DeliveryMode = DeliveryModes.Transient
        };
        // The default exchange routes to the queue named by the routing key.
        await PublishRaw(string.Empty, replyTo, properties, Serialize(response), CancellationToken.None);
    }

    /// <summary>
    /// Makes sure the exchange, the queue and their binding exist before the first publish on a
    /// route, so a message sent before its subscriber starts waits in the queue.
    /// </summary>
    private async Task EnsureRoute(EventBusOptions options, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(options);
        if (declaredRoutes.ContainsKey(RouteKey(options)))
        {
            return;
        }

        var channel = await DeclareRoute(options, null, cancellationToken);
        await CloseQuietly(channel);
        declaredRoutes.TryAdd(RouteKey(options), true);
    }

    /// <summary>
    /// Declares the route on a new channel and returns that channel. A queue or exchange that
    /// already exists with other arguments is used as it is (the failed declaration closes the
    /// channel, so a fresh one checks it passively).
    /// </summary>
    private async Task<IChannel> DeclareRoute(EventBusOptions options, ushort? consumerConcurrency,
        CancellationToken cancellationToken)
    {
        var channelOptions = new CreateChannelOptions(false, false, consumerDispatchConcurrency: consumerConcurrency);
        var channel = await connection.CreateChannelAsync(channelOptions, cancellationToken);
        var exchangeType = string.IsNullOrEmpty(options.ExchangeType) ? ExchangeType.Direct : options.ExchangeType;

        try
        {
            await channel.ExchangeDeclareAsync(options.Exchange, exchangeType, durable: false, autoDelete: false,
                cancellationToken: cancellationToken);
        }
        catch (OperationInterruptedException e) when (e.ShutdownReason?.ReplyCode == PreconditionFailed)
        {
            logger.LogWarning("Event bus: exchange {Exchange} exists with other settings; using it as it is",
                options.Exchange);
            channel = await Reopen(channel, channelOptions, cancellationToken);
            await channel.ExchangeDeclarePassiveAsync(options.Exchange, cancellationToken);
        }

        if (string.IsNullOrEmpty(options.QueueName))
        {
            return channel;
        }

        var queueOptions = options.QueueOptions ?? DefaultQueueOptions;
        var arguments = queueOptions.MaxPriority > 0
            ? new Dictionary<string, object?> { ["x-max-priority"] = (int)queueOptions.MaxPriority }
            : null;
        try
        {
            await channel.QueueDeclareAsync(options.QueueName, queueOptions.Durable, queueOptions.Exclusive,
                queueOptions.AutoDelete, arguments, cancellationToken: cancellationToken);
        }
        catch (OperationInterruptedException e) when (e.ShutdownReason?.ReplyCode == PreconditionFailed)
        {
            logger.LogWarning("Event bus: queue {Queue} exists with other settings; using it as it is",
                options.QueueName);
            channel = await Reopen(channel, channelOptions, cancellationToken);
            await channel.QueueDeclarePassiveAsync(options.QueueName, cancellationToken);
        }

        await channel.QueueBindAsync(options.QueueName, options.Exchange, options.RoutingKey,
            cancellationToken: cancellationToken);
        return channel;
    }

    private async Task<IChannel> Reopen(IChannel closed, CreateChannelOptions channelOptions,
        CancellationToken cancellationToken)
    {
        await CloseQuietly(closed);
        return await connection.CreateChannelAsync(channelOptions, cancellationToken);
    }

    private async Task PublishRaw(string exchange, string routingKey, BasicProperties properties, byte[] body,
        CancellationToken cancellationToken)
    {
        await publishLock.WaitAsync(cancellationToken);
        try
        {
            if (publishChannel.IsClosed)
            {
                await CloseQuietly(publishChannel);
                publishChannel = await connection.CreateChannelAsync(cancellationToken: cancellationToken);
            }

            await publishChannel.BasicPublishAsync(exchange, routingKey, mandatory: false, properties, body,
                cancellationToken);
        }
        finally
        {
            publishLock.Release();
        }
    }

    /// <summary>
    /// A failed TResponse made by the bus itself. A response type that hides Result with an enum
    /// of its own also gets that enum's failure value (Error, Failed, Fail or Failure), so the
    /// failure does not read as that enum's first value.
    /// </summary>
    private static TResponse ErrorResponse<TResponse>(RpcResponse.ResultType result, string key, string text)
        where TResponse : RpcResponse, new()
    {
        var response = new TResponse { Result = result, ResponseKey = key, ResponseMessage = text };
        var ownResult = typeof(TResponse).GetProperty("Result", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
        if (ownResult is { CanWrite: true, PropertyType.IsEnum: true } && ownResult.PropertyType != typeof(RpcResponse.ResultType))
        {
            foreach (var name in new[] { "Error", "Failed", "Fail", "Failure" })
            {
                if (Enum.TryParse(ownResult.PropertyType, name, out var failure))
                {
                    ownResult.SetValue(response, failure);
                    break;
                }
            }
        }

        return response;
    }

    private static BasicProperties CreateProperties(EventBusInternalMessage message) => new()
    {
        ContentType = JsonContentType,
        Type = message.GetType().FullName,
        MessageId = Guid.NewGuid().ToString("N"),
        Timestamp = new AmqpTimestamp(DateTimeOffset.UtcNow.ToUnixTimeSeconds()),
        DeliveryMode = DeliveryModes.Transient,
        Priority = message.MessagePriority switch
        {
            MessagePriority.Low => 1,
            MessagePriority.High => 9,
            _ => 5
        }
    };

    /// <summary>
    /// Serializes with the runtime type, so a message or reply typed by a base class still carries
    /// all of its members.
    /// </summary>
    private static byte[] Serialize(object value) => JsonSerializer.SerializeToUtf8Bytes(value, value.GetType(), JsonOptions);

    private static string RouteKey(EventBusOptions options) =>
        $"{options.Exchange}\u001f{options.ExchangeType}\u001f{options.QueueName}\u001f{options.RoutingKey}";

    private async Task CloseQuietly(IChannel channel)
    {
        try
        {
            if (channel.IsOpen)
            {
                await channel.CloseAsync();
            }
        }
        catch (Exception e)
        {
            logger.LogDebug(e, "Event bus: closing a channel failed");
        }

        channel.Dispose();
    }
}
