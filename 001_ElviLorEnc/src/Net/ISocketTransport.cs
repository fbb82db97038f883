/*
 * Declares the contract for socket-based transports, with public endpoints and connection status,
 * plus internal completion callbacks, one for each kind of asynchronous socket operation.
 */
using System.Net;

namespace ElviLor.Enc.Net
{
    public interface ISocketTransport : ITransport, ISocketable, IBindable, IClosable
    {
        EndPoint LocalAddress { get; }
        EndPoint RemoteAddress { get; }
        bool IsConnected { get; }
    }

    internal interface ISocketTransportInternal
    {
        void FinishAccept(IEventArg args);
        void FinishConnect(IEventArg args);
        void FinishDisconnect(IEventArg args);
        void FinishRead(IEventArg args);
        void FinishWrite(IEventArg args);
        void FinishReceive(IEventArg args);
    }
}
