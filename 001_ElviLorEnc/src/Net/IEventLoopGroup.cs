using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElviLor.Enc.Net;

/// <summary>
/// Executors and GetNext are redeclared to return event loops; RegisterAsync attaches a channel to
/// the group.
/// </summary>
public interface IEventLoopGroup : IEventExecutorGroup
{
    /// <summary>
    /// Executors
    /// </summary>
    IEnumerable<IEventLoop> Executors { get; }

    /// <summary>
    /// Get next
    /// </summary>
    new IEventLoop GetNext();

    /// <summary>
    /// Register Async
    /// </summary>
    Task RegisterAsync(IChannel channel);
}
