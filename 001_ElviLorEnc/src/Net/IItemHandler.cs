namespace ElviLor.Enc.Net;

public interface IItemHandler<TIn>
{
    /// <summary>
    /// Name identifies the handler so it can be unregistered by name.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Processes a specific element asynchronously.
    /// </summary>
    /// <param name="input">The input value to be processed.</param>
    Task ProcessAsync(TIn input);
}
