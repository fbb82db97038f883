/*
 * Exposes a System.Net.Sockets socket.
 */
using System.Net.Sockets;

namespace ElviLor.Enc.Net;

public interface ISocketable
{
    Socket Socket { get; }
}
