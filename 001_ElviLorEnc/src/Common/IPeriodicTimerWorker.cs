/*
 * Contract for a disposable worker started with a time span and async work, then stopped.
 */
namespace ElviLor.Enc.Common;

public interface IPeriodicTimerWorker : IDisposable
{
    TimeSpan Cycle { get; set; }
    void StartWorker(TimeSpan timespan, Func<Task> work);
    void StopWorker();
}
