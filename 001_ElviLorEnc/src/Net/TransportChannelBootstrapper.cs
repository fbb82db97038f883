using System;

namespace ElviLor.Enc.Net;

/// <summary>
/// 전송을 실은 채널을 만드는 부트스트래퍼. 실행·파이프라인·개폐는 공통 기반이 맡고,
/// 이곳은 전송으로 채널을 만드는 팩토리를 지정하는 한 가지를 제공한다.
/// </summary>
public sealed class TransportChannelBootstrapper
    : ChannelBootstrapper<TransportChannelBootstrapper, IChannel>
{
    public TransportChannelBootstrapper() { }

    private TransportChannelBootstrapper(TransportChannelBootstrapper context) : base(context) { }

    /// <summary>
    /// 주어진 전송으로 <see cref="DefaultTransportChannel"/> 을 만드는 팩토리를 지정한다.
    /// 유형이 <c>None</c> 이면 전송의 유형을 쓴다.
    /// </summary>
    public TransportChannelBootstrapper Transport(ITransport transport,
                                                   ChannelType channelType = ChannelType.None)
    {
        ArgumentNullException.ThrowIfNull(transport);
        // The transport is captured once, so every channel this factory makes carries the same
        // transport instance.
        return ChannelFactory(() => new DefaultTransportChannel(transport, channelType));
    }

    /// <summary>
    /// Copies this builder's state through the private base copy constructor.
    /// </summary>
    public override TransportChannelBootstrapper Clone() => new(this);
}
