using System.Net.Sockets;

namespace ElviLor.Enc.Net;

/// <summary>
/// Extension methods for enhancing socket functionality related to Enc operations.
/// </summary>
public static class SocketExtensions
{
    /// <summary>
    /// Checks if the specified socket is currently connected.
    /// </summary>
    /// <param name="s">The socket to check for connectivity.</param>
    /// <returns>
    /// <c>true</c> if the socket is connected and can communicate; otherwise, <c>false</c>.
    /// The method will return <c>false</c> if the socket is not connected, or if an exception occurs 
    /// during the connectivity check (e.g., due to network issues or disposed sockets).
    /// </returns>
    public static bool SocketConnected(this Socket s)
    {
        try
        {
            if (!s.Connected)
            {
                return false;
            }

            // Poll with a one-microsecond wait reports readable both when data is waiting and when
            // the peer has closed, so readable with zero bytes available is treated as
            // disconnected.
            return !s.Poll(1, SelectMode.SelectRead) || s.Available != 0;
        }
        catch (Exception ex) when (ex is SocketException or ObjectDisposedException)
        {
            // A disposed or failed socket counts as not connected rather than throwing to the
            // caller.
            return false;
        }
    }
}
