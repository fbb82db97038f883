/*
 * An executor that reports whether it is an event loop, exposes its parent group, and tests
 * whether a given thread belongs to it.
 */
using System.Threading;

namespace ElviLor.Enc.Net;

public interface IEventExecutor : IEventExecutorGroup
{
    IEventExecutorGroup? Parent { get; }

    bool IsEventLoop { get; }

    bool IsInEventLoop(Thread thread);
}
