using ElviLor.Enc.Common;

using Microsoft.Extensions.Logging;

namespace ElviLor.Enc.Net;

/// <summary>Netty 의 <c>ChannelHandlerAdapter</c> 에 대응하는 기초 핸들러.
/// 핸들러 형식별 로거를 제공한다.</summary>
public class ChannelHandlerAdapter<THandler> : ChannelHandlerAdapter
    where THandler : ChannelHandlerAdapter<THandler>
{
    /// <summary>
    /// One logger per handler instance, with the concrete handler type THandler as its category
    /// rather than this base.
    /// </summary>
    private readonly ILogger _logger = DefaultLoggerFactory.CreateLogger<THandler>();
    protected override ILogger Logger => _logger;
}
