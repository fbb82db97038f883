/*
 * Serial channel settings: the port name, DTR and RTS flags, baud rate and data bits. Parity and
 * stop bits use the System.IO.Ports types. Wait, read and write timeouts are plain integers.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Ports;

namespace ElviLor.Enc.Net;

[SuppressMessage("Style", "IDE0032:자동 구현 속성 사용", Justification = "<보류 중>")]
public interface ISerialChannelConfiguration : IChannelConfiguration
{
    string PortName { get; }

    bool DTR { get; }
    bool RTS { get; }
    int BaudRate { get; }

    int DataBits { get; }

    Parity ParityBit { get; }

    StopBits StopBits { get; }

    int WaitTime { get; }

    int ReadTimeout { get; }

    int WriteTimeout { get; }
}
