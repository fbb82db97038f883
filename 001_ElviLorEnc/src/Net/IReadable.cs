namespace ElviLor.Enc.Net;

/// <summary>
/// Read returns the channel, so calls can be chained.
/// </summary>
public interface IReadable
{
    /// <summary>
    /// Read
    /// </summary>
    IChannel Read();
}
