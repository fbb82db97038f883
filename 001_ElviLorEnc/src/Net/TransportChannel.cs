using ElviLor.Enc.Common;

using System;
using System.Text;
using System.Threading.Tasks;

namespace ElviLor.Enc.Net;

/// <summary>
/// CAN, Serial 등과 같은 특수 통신 채널을 위한 기본 클래스입니다.
/// Pipeline 관리, 채널 식별(ID), 이벤트 루프 등록 및 메시지 전송(Write/Flush)과 같은
/// 공통 채널 로직을 제공합니다.
/// </summary>
public class TransportChannel : IChannel, IWritable
{
    // 에러 로그 남을 경우 참고용
    private static readonly Microsoft.Extensions.Logging.ILogger Logger = DefaultLoggerFactory.CreateLogger<TransportChannel>();

    private readonly DefaultChannelPipeline _pipeline;

    /// <summary>
    /// Guards only the Transport setter. The getter reads the volatile field without taking the
    /// lock.
    /// </summary>
    private readonly object _transportSync = new();
    private volatile ITransport _transport;
    private volatile IEventLoop _eventLoop;
    private volatile bool _registered;

    /// <summary>
    /// Stays true until the first successful Register0. It separates the first registration, which
    /// fires ChannelActive, from a re-registration, which resumes reading instead.
    /// </summary>
    private bool _neverRegistered = true;

    /// <summary>
    /// Cache key for ToString. The cached text is reused only while Active still equals the value
    /// it was built with.
    /// </summary>
    private bool? _strValActive;
    private string _strVal;

    public ChannelType ChannelType { get; set; }

    public ITransport Transport
    {
        get => _transport;
        set
        {
            lock (_transportSync)
            {
                // Assigning the current transport again does nothing, so the attach and detach
                // callbacks run only on a real change.
                if (_transport == value)
                {
                    return;
                }
                (value as ITransportInternal)?.AttachChannel(this);
                (_transport as ITransportInternal)?.DetachChannel(this);
                // The field changes only after the new transport is attached and the old one
                // detached, all under _transportSync.
                _transport = value;
            }
        }
    }

    public IChannelPipeline Pipeline => _pipeline;

    public bool Open => _transport?.IsOpen ?? false;

    public bool Active => _transport?.IsActive ?? false;

    /// <summary>
    /// TransportChannel 인스턴스를 초기화합니다.
    /// 기본 ID 생성기를 사용하며 파이프라인을 초기화합니다.
    /// </summary>
    protected TransportChannel(IChannel parent)
    {
        Parent = parent;

        Id = NewId0();
        _pipeline = NewChannelPipeline0();
        _eventLoop = null;
    }

    /// <summary>
    /// TransportChannel 인스턴스를 지정된 ID로 초기화합니다.
    /// </summary>
    protected TransportChannel(IChannel parent, IChannelId id)
    {
        ArgumentNullException.ThrowIfNull(id, nameof(id));

        Parent = parent;

        Id = id;
        _pipeline = NewChannelPipeline0();
        _eventLoop = null;
    }

    public IByteBufferAllocator Allocator => Configuration.Allocator;

    public IChannelConfiguration Configuration => _configuration ??= new DefaultChannelConfiguration(this);
    private IChannelConfiguration? _configuration;

    public bool IsWritable => _transport?.IsWritable ?? false;

    public ChannelMetadata Metadata { get; } = new(true);

    public IChannelUnsafe Unsafe => _unsafe ??= new TransportUnsafe(this);
    private IChannelUnsafe? _unsafe;

    /// <summary>Completes when the transport is closed.</summary>
    public Task CloseCompletion => (_transport as IClosable)?.CloseCompletion ?? Task.CompletedTask;

    public Task CloseAsync() => _pipeline.CloseAsync();

    public void CloseForcibly() => (_transport as IClosable)?.CloseForcibly();

    /// <summary>Outbound work of a transport channel goes straight to its transport.</summary>
    private sealed class TransportUnsafe(TransportChannel channel) : IChannelUnsafe
    {
        public ChannelOutboundBuffer OutboundBuffer => null!;

        public Task RegisterAsync(IEventLoop eventLoop) => channel.RegisterAsync(eventLoop);

        public Task DeregisterAsync() => channel.DeregisterAsync();

        public Task WriteAsync(object message)
        {
            channel.Transport?.Write(message);
            return Task.CompletedTask;
        }

        public void Flush() => (channel.Transport as ITransportInternal)?.Flush();
    }

    /// <summary>
    /// 채널의 고유 식별자를 가져옵니다.
    /// </summary>
    public IChannelId Id { get; }

    /// <summary>
    /// 이 채널의 부모 채널을 반환합니다.
    /// 채널 계층 구조가 없는 경우 null을 반환합니다.
    /// </summary>
    public IChannel Parent { get; }

    /// <summary>
    /// 이 채널에서 I/O 작업을 처리하는 이벤트 루프를 반환합니다.
    /// </summary>
    public IEventLoop EventLoop => _eventLoop;

    /// <summary>
    /// 이 채널이 이벤트 루프에 등록되었는지 여부를 가져옵니다.
    /// </summary>
    public bool Registered => _registered;

    /// <summary>
    /// 새 고유 채널 ID를 생성합니다. 파생 클래스에서 재정의할 수 있습니다.
    /// </summary>
    protected virtual IChannelId NewId0() =>
        DefaultChannelId.NewInstance();

    protected virtual DefaultChannelPipeline NewChannelPipeline0() =>
        new(this);

    /// <summary>
    /// 채널 연결을 해제하고 이벤트 루프에서 등록을 취소합니다.
    /// </summary>
    public Task DeregisterAsync()
    {
        AssertEventLoop();

        // This public path never fires ChannelInactive.
        return DeregisterAsync(false);
    }

    public Task StartAsync() => _pipeline.StartAsync();

    public Task StopAsync() => _pipeline.StopAsync();

    /// <summary>
    /// 이 채널의 파이프라인을 통해 출력되는 메시지 플러시를 요청합니다.
    /// </summary>
    public IChannel Flush()
    {
        _pipeline.Flush();
        return this;
    }

    /// <summary>
    /// 비동기식으로 전송 대기열에 메시지를 씁니다. 데이터는 비동기적으로 전송됩니다.
    /// </summary>
    public Task WriteAsync(object message) => _pipeline.WriteAsync(message);

    /// <summary>
    /// 비동기식으로 전송 대기열에 메시지를 쓰고 이 채널의 파이프라인에 대해 FlushAsync를 호출합니다.
    /// </summary>
    public Task WriteAndFlushAsync(object message) => _pipeline.WriteAndFlushAsync(message);

    /// <summary>
    /// 채널 ID의 해시 코드를 반환합니다.
    /// </summary>
    public override int GetHashCode() => Id.GetHashCode();

    /// <summary>
    /// 인스턴스 일치 여부를 확인합니다.
    /// </summary>
    public override bool Equals(object obj) => ReferenceEquals(this, obj);

    /// <summary>
    /// ID로 채널을 비교합니다.
    /// </summary>
    public int CompareTo(IChannel o) => !ReferenceEquals(this, o) ? Id.CompareTo(o?.Id) : 0;

    /// <summary>
    /// 디버깅을 위해 채널 ID가 포함된 문자열 표현을 반환합니다.
    /// </summary>
    public override string ToString()
    {
        // Active is read once so the cache check and the stored key use the same value.
        bool active = Active;
        if (_strValActive == active && _strVal != null)
        {
            return _strVal;
        }

        // The text holds only the ID. The active flag is kept only to decide when to rebuild it.
        StringBuilder buf = new StringBuilder(16)
            .Append("[id: 0x")
            .Append(Id.AsShortText())
            .Append(']');

        _strVal = buf.ToString();
        _strValActive = active;

        return _strVal;
    }

    /// <summary>
    /// (선택 사항) 특정 이벤트 루프 유형과의 호환성을 확인합니다. 기본은 TRUE입니다.
    /// </summary>
    private static bool IsCompatible(IEventLoop eventLoop) => true;

    /// <summary>
    /// 채널을 이벤트 루프에 등록합니다. 이 채널의 I/O 작업은 이벤트 루프에서 수행됩니다.
    /// </summary>
    public Task RegisterAsync(IEventLoop eventLoop)
    {
        // 1. 입력 유효성 검사
        if (eventLoop == null)
        {
            // Bad input comes back as a faulted task rather than a thrown exception.
            return TaskEx.FromException(new ArgumentNullException(nameof(eventLoop)));
        }

        if (Registered)
        {
            return TaskEx.FromException(new InvalidOperationException("이미 이벤트 루프에 등록되었습니다."));
        }

        // 2. 루프 유형 체크
        if (!IsCompatible(eventLoop))
        {
            return TaskEx.FromException(new InvalidOperationException("호환되지 않는 이벤트 루프 유형: " + eventLoop.GetType().Name));
        }

        // 3. 결과 처리를 위한 TCS 생성
        TaskCompletionSource tcs = new(TaskCreationOptions.RunContinuationsAsynchronously);

        // 4. 채널에 루프 할당 (루프 스레드 여부와 관계없이 일단 할당)
        _eventLoop = eventLoop;

        // 5. 스레드 안전성 보장 및 Register0 실행
        if (eventLoop.IsEventLoop)
        {
            // 이미 루프 스레드라면 즉시 실행
            Register0(tcs);
        }
        else
        {
            // If the loop refuses the work item, the promise is failed here so callers awaiting
            // the task do not wait forever.
            try
            {
                // 루프 스레드가 아니라면 루프의 큐에 등록 작업 전송
                eventLoop.Execute(static (u, p) => ((TransportChannel)u)?.Register0((TaskCompletionSource)p), this, tcs);
            }
            catch (Exception t)
            {
                Logger.Warn("Channel", "이벤트 루프에서 등록 작업이 수락되지 않은 채널을 강제로 닫습니다.", null,
                    ("Channel", this),
                    ("Exception", t.Message));
                Util.SafeSetFailure(tcs, t, Logger);
            }
        }

        // The task completes when Register0 has run on the loop, not when this method returns.
        return tcs.Task;
    }

    /// <summary>
    /// 등록 작업이 이벤트 루프 스레드에서 수행되는지 확인합니다.
    /// </summary>
    protected void AssertEventLoop()
    {
    }

    protected bool EnsureOpen(TaskCompletionSource promise)
    {
        if (!Open)
        {
            Util.SafeSetFailure(promise, new ClosedChannelException(), Logger);
            return false;
        }

        return true;
    }

    /// <summary>
    /// 실제 등록 로직을 수행합니다. (채널의 이벤트 루프 스레드에서 실행됨)
    /// </summary>
    private void Register0(TaskCompletionSource promise)
    {
        if (promise == null)
        {
            return;
        }

        try
        {
            // Registration fails with ClosedChannelException when the promise cannot be made
            // uncancellable or the transport is not open.
            if (!promise.SetUnCancellable() || !EnsureOpen(promise))
            {
                Util.SafeSetFailure(promise, new ClosedChannelException(), Logger);
                return;
            }

            // Read before the flag is cleared, so only the very first registration sees true.
            bool firstRegistration = _neverRegistered;

            _neverRegistered = false;
            _registered = true;

            // The promise completes before ChannelRegistered fires. Its continuations run
            // asynchronously because the promise is created with RunContinuationsAsynchronously.
            Util.SafeSetSuccess(promise, Logger);
            _pipeline.FireChannelRegistered();
            // Only an already active transport triggers anything: ChannelActive on the first
            // registration, or a Read when AutoRead is on for a later one.
            if (Active)
            {
                if (firstRegistration)
                {
                    _pipeline.FireChannelActive();
                }
                else if (Transport?.AutoRead ?? false)
                {
                    Transport.Read(); // Resume
                }
            }
        }
        catch (Exception t)
        {
            Util.SafeSetFailure(promise, t, Logger);
        }
    }

    private Task DeregisterAsync(bool fireChannelInactive)
    {
        // When not registered, this returns a completed task without queuing work on the loop.
        if (!_registered)
        {
            return TaskEx.Completed;
        }

        TaskCompletionSource promise = new(TaskCreationOptions.RunContinuationsAsynchronously);
        Operation.InvokeLater(EventLoop, () =>
        {
            try
            {
                if (fireChannelInactive)
                {
                    _pipeline.FireChannelInactive();
                }

                // Checked again inside the queued work because two queued deregistrations can both
                // pass the first check.
                if (_registered)
                {
                    _registered = false;
                    _pipeline.FireChannelUnregistered();
                }

                Util.SafeSetSuccess(promise, Logger);
            }
            catch (Exception t)
            {
                Util.SafeSetFailure(promise, t, Logger);
            }
        });

        return promise.Task;
    }
}
