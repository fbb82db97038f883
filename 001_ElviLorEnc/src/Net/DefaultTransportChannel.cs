using System;

namespace ElviLor.Enc.Net;

/// <summary><c>ITransport</c> 를 실어 나르는 채널. 전송과 채널 유형, 부모 채널을 지닌다.</summary>
public sealed class DefaultTransportChannel : TransportChannel
{
    public DefaultTransportChannel(ITransport transport, ChannelType channelType = ChannelType.None,
                                    IChannel? parent = null) : base(parent)
    {
        ArgumentNullException.ThrowIfNull(transport);
        // An explicit type wins; None falls back to transport.TransportChannelType.
        ChannelType = channelType == ChannelType.None ? transport.TransportChannelType : channelType;
        Transport = transport;
    }
}
