using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ElviLor.Enc.Net.Utilities.Queue;

/// <summary>
/// Class that handles asynchronous input for each worker thread.
/// </summary>
/// <typeparam name="TIn">Type of processing object.</typeparam>
/// <param name="Name">Name of the handler to be displayed in debugging.</param>
/// <param name="Handler">Asynchronous function to handle an input task.</param>
public record ActionHandler<TIn>(string Name, Func<TIn, Task> Handler) : IItemHandler<TIn>
{
    #region Public members

    /// <summary>
    /// Asynchronously process the input.
    /// </summary>
    /// <param name="input">Item to handle.</param>
    /// <returns></returns>
    public Task ProcessAsync(TIn input)
    {
        // The task from Handler is returned unchanged, so a synchronous throw surfaces to the
        // caller, and a null Handler throws NullReferenceException.
        return Handler(input);
    }

    #endregion // Public members
}
