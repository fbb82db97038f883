/*
 * Turns each accepted transport that arrives as a read message into a child channel. It builds the
 * channel, runs the optional initializer, ties deregistration to the transport's cleanup,
 * registers the child on the parent's event loop, starts reading and passes the child on. Any
 * other message is forwarded untouched. If wiring throws, the child is deregistered, the transport
 * disposed and the exception fired down the pipeline.
 */
using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;

using ElviLor.Enc.Common;

using Microsoft.Extensions.Logging;

namespace ElviLor.Enc.Net;

/// <summary>
/// 수락된 연결을 받아 채널로 감싸는 공유 핸들러.
/// 수락된 <see cref="AcceptedTransport"/> 마다 자식 채널을 만들어 초기화하고,
/// 이벤트 루프에 등록한 뒤 읽기를 걸고 다음 핸들러로 넘긴다.
/// 등록이 실패하면 기록한다.
/// </summary>
public class ServerChannelAcceptor(Action<IChannel>? childInitializer = null)
    : ChannelHandlerAdapter<ServerChannelAcceptor>
{
    /// <summary>
    /// Keeps only the shared initializer and no per-connection state, so one instance may sit in
    /// several pipelines.
    /// </summary>
    public override bool IsSharable => true;

    public override void ChannelRead(IChannelHandlerContext context, object message)
    {
        if (message is not AcceptedTransport accepted)
        {
            context?.FireChannelRead(message!);
            return;
        }

        // 부모 채널이 지정되지 않았으면 현재 컨텍스트의 채널을 부모로 쓴다.
        var parentChannel = accepted.Parent ?? context?.Channel;
        // A None channel type here makes the child take the transport's own channel type.
        IChannel child = new DefaultTransportChannel(accepted.Transport,
                                                     parentChannel?.ChannelType ?? ChannelType.None,
                                                     parentChannel);

        try
        {
            childInitializer?.Invoke(child);

            // 전송이 정리될 때 자식 채널의 등록을 해제한다.
            if (accepted.Transport is AbstractTransport abstractTransport)
                abstractTransport.AddCleanUpTask(Disposable.Create(child, Deregister));

            var eventLoop = parentChannel?.EventLoop ?? context?.Channel?.EventLoop;
            // Registration is asynchronous; only a faulted result is observed, and it is logged
            // rather than thrown back here.
            if (eventLoop is not null && !child.Registered)
            {
                // 등록이 실패하면 기록한다.
                child.RegisterAsync(eventLoop).ContinueWith(
                    (task, state) => Fail((IChannel)state!, task.Exception!),
                    child, CancellationToken.None,
                    TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
            }

            // Reading starts before the child is passed on, whether or not registration has
            // finished.
            accepted.Transport.Read();   // 수락 시점에 읽기를 건다

            context?.FireChannelRead(child);
        }
        catch (Exception ex)
        {
            Logger.Log(LogLevel.Error, default(EventId), "수락된 채널 배선 실패", ex, (state, _) => state);
            // Partial wiring is undone before the error is reported, so a half-built child does
            // not stay registered.
            Deregister(child);
            (accepted.Transport as IDisposable)?.Dispose();
            context?.FireExceptionCaught(ex);
        }
    }

    private static void Deregister(IChannel child)
    {
        // Nothing to do for a child that never registered or has no event loop.
        if (!child.Registered || child.EventLoop is not { } eventLoop) return;

        // Deregistration runs on the loop's own thread: directly when already on it, otherwise
        // queued through the executor.
        if (eventLoop.IsEventLoop) child.Pipeline.DeregisterAsync();
        else ((IExecutor)eventLoop).Execute(static state => ((IChannel)state!).Pipeline.DeregisterAsync(), child);
    }

    /// <summary>
    /// A logger is created on the spot because this static callback has no instance Logger.
    /// </summary>
    private static void Fail(IChannel child, Exception exception) =>
        DefaultLoggerFactory.CreateLogger<ServerChannelAcceptor>()
                            .Log(LogLevel.Error, default, $"수락된 채널 등록 실패: {child}", exception,
                                 (state, _) => state);
}
