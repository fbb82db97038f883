/*
 * Contract for starting to listen on a local IP endpoint.
 */
namespace ElviLor.Enc.Net;

public interface IListenable
{
    void Listen(System.Net.IPEndPoint localEp);
} 
