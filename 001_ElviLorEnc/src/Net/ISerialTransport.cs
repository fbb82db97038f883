/*
 * Serial transport that exposes its SerialPort and is opened explicitly through Open.
 */
using System.IO.Ports;

namespace ElviLor.Enc.Net;

public interface ISerialTransport : ITransport, IClosable
{
    SerialPort SerialPort { get; }

    void Open();
}
