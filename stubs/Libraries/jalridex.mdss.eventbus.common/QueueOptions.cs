// Stand-in for the maker's event-bus library (jalridex.mdss.eventbus.common): queue declaration settings.
namespace jalridex.mdss.eventbus.common;

/// <summary>
/// How a route's queue is declared. Every party declaring the same queue must use the same values,
/// so a route without options uses these defaults too.
/// </summary>
public class QueueOptions
{
    public bool Durable { get; init; }

    public bool Exclusive { get; init; }

    public bool AutoDelete { get; init; }

    /// <summary>
    /// Highest AMQP priority the queue honours (x-max-priority); 0 declares a plain queue.
    /// </summary>
    public byte MaxPriority { get; init; } = 10;
}
