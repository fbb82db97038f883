using System.IO.Ports;

namespace ElviLor.Enc.Net;

/// <summary>A channel over a serial port.</summary>
public interface ISerialChannel : IChannel, IReadable
{
    SerialPort? SerialPort { get; }
}
