/*
 * Low-level binding to a local endpoint, connecting to a remote endpoint with a local one, and
 * disconnecting, each as an awaitable task.
 */
using System.Net;
using System.Threading.Tasks;

namespace ElviLor.Enc.Net;

public interface IConnectableUnsafe
{
    Task BindAsync(EndPoint localAddress);
    Task ConnectAsync(EndPoint remoteAddress, EndPoint localAddress);
    Task DisconnectAsync();
}
