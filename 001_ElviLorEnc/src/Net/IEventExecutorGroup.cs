/*
 * Groups executors and hands out the next one through GetNext. It supports graceful shutdown,
 * either with defaults or with a quiet period and a timeout. IsShuttingDown and
 * TerminationCompletion track that shutdown.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElviLor.Enc.Net;

public interface IEventExecutorGroup : IScheduledExecutorService
{
    IEnumerable<IEventExecutor> Executors { get; }

    bool IsShuttingDown { get; }

    Task ShutdownGracefullyAsync();

    Task ShutdownGracefullyAsync(System.TimeSpan quietPeriod, System.TimeSpan timeout);

    Task TerminationCompletion { get; }

    IEventExecutor GetNext();
}
