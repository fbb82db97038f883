/*
 * Contract for binding an object to a local endpoint.
 */
namespace ElviLor.Enc.Net;

public interface IBindable
{
    void Bind(System.Net.EndPoint localEp);
} 
