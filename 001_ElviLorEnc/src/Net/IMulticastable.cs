/*
 * Contract for joining and leaving an IP multicast group; the network interface and local address
 * are optional and default to null.
 */
namespace ElviLor.Enc.Net;

public interface IMulticastable
{
    void JoinMulticast(System.Net.IPAddress multicastAddress, int port, System.Net.NetworkInformation.NetworkInterface networkInterface = null, System.Net.IPAddress localAddress = null);

    void LeaveMulticast(System.Net.IPAddress multicastAddress, System.Net.NetworkInformation.NetworkInterface networkInterface = null, System.Net.IPAddress localAddress = null);
}
