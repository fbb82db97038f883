namespace ElviLor.Enc.Net;

/// <summary>
/// Offer reports acceptance as bool; Poll and Peek return a nullable T instead of a success flag.
/// </summary>
public interface ILinkedQueue<T>
{
    /// <summary>
    /// Offer
    /// </summary>
    bool Offer(T e);

    /// <summary>
    /// Poll
    /// </summary>
    T? Poll();

    /// <summary>
    /// Peek
    /// </summary>
    T? Peek();

}
