using System;

namespace ElviLor.Enc.Net;

/// <summary>
/// Overloads take state and context arguments so data can be passed without capturing it in a
/// closure.
/// </summary>
public interface IExecutor
{
    /// <summary>
    /// execute  
    /// </summary>
    void Execute(IRunnable task);

    /// <summary>
    /// execute
    /// </summary>
    void Execute(Action<object> action, object? state);

    /// <summary>
    /// execute
    /// </summary>
    void Execute(Action action);

    /// <summary>
    /// execute
    /// </summary>
    void Execute(Action<object, object> action, object? context, object? state);
}
