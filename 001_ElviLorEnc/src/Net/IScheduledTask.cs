/*
 * A scheduled task that can be cancelled and exposes its deadline and completion task. GetAwaiter
 * lets callers await it directly.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ElviLor.Enc.Net;

public interface IScheduledTask
{
    bool Cancel();
    PreciseTimeSpan Deadline { get; }
    Task Completion { get; }

    TaskAwaiter GetAwaiter();
}
