using System;
using System.Collections.Concurrent;
using System.IO.Pipelines;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

using ElviLor.Enc.Net.Codecs;
using Microsoft.Extensions.Logging;

namespace ElviLor.Enc.Net;
/// <summary>
/// Base transport whose sends and receives pass through channels drained by two loops started in
/// the constructor. It counts pending writes against the high and low water marks to report
/// writability.
/// </summary>
public abstract class AbstractTransport<TTransport> : AbstractTransport, ITransport<TTransport>, IDisposable, ITransportInternal
    where TTransport : ITransport<TTransport>
{
    protected abstract void DoClose();

    protected EventArgsPool ReadOperationPool
    {
        get => _readOperationPool;
        set => _readOperationPool = value;
    }
    protected EventArgsPool WriteOperationPool
    {
        get => _writeOperationPool;
        set => _writeOperationPool = value;
    }
    private EventArgsPool _readOperationPool = new(100);
    private EventArgsPool _writeOperationPool = new(100);

    protected bool ReadPending { get; set; }

    #region Writability — 전송별 쓰기 대기 카운터
    //
    // 쓰기 요청(Write)은 실제 소켓에 닿기 전에 여기서 대기한다.
    // 전송이 닿지 않아 이 수가 비워지지 않는 것은 버그가 아닌
    // 배압(backpressure)의 정상 표현이다.

    // 값은 쓰기 경로 어디에서나 갱신되므로(변경에 락을 잡지 않는다)
    // 관찰은 반드시 volatile 접근으로만 한다.
    private int _pendingWrites;

    /// <summary>현재 이 전송의 내부 대기열에 머물러 있는 쓰기 요청(보낼 바이트 덩어리)의 수.
    /// 전송이 네트워크로 떠나지 않고 쌓여 있는 정도를 보여 준다.</summary>
    public int PendingWriteCount => Volatile.Read(ref _pendingWrites);

    // 대기 중인 쓰기 수가 상한에 닿으면 쓰기 불가, 하한 이하로 내려가면 다시 쓰기 가능으로 바뀐다.
    private int _writable = 1;    // 1: 아직 쓸 수 있음(기본), 0: High 상한을 넘어 대기 중

    /// <summary>쓰기 대기 상한(High Water).</summary>
    public int WriteBufferHighWaterMark { get; set; } = 64;

    /// <summary>쓰기 가능 상태로 되돌아가는 하한(Low Water).</summary>
    public int WriteBufferLowWaterMark { get; set; } = 32;

    // ── 백압: 채널에 바로 들어가지 못한 쓰기 ────────────────────────────────────────────────
    //
    // 이런 쓰기는 `_backpressureTail` 에 차례로 이어져 도착한 순서대로 채널에 들어간다.
    private readonly object _backpressureSync = new();
    /// <summary>
    /// Each deferred write awaits the one before it, so deferred writes enter the send channel in
    /// arrival order. Swapped only under _backpressureSync.
    /// </summary>
    private Task _backpressureTail = Task.CompletedTask;
    /// <summary>
    /// While this is nonzero, EnqueueSend must defer too. A direct write would otherwise overtake
    /// an earlier deferred one.
    /// </summary>
    private int _backpressurePending;

    private int _sendBufferSize = 1024 * 32;
    private int _readBufferSize = 1024 * 32;

    private Pipe? _pipe;
    private readonly PipeOptions? _pipeOptions;

    /// <summary>
    /// The loops start here, so the virtual CreateSendChannel and both loops run before any derived
    /// constructor body.
    /// </summary>
    protected AbstractTransport(PipeOptions? pipeOptions = null)
    {
        Logger = CreateLogger(GetType().Name);
        _pipeOptions = pipeOptions;
        SendChannel = CreateSendChannel();
        ReceiveChannel = Channel.CreateUnbounded<IReadOnlyRentedBuffer<byte>>();
        Cancellation = new CancellationTokenSource();

        StartSendLoop();
        StartReceiveLoop();
    }

    /// <summary>
    /// 남아 있는 쓰기 수를 상한·하한에 맞춰 쓰기 가능 상태에 반영하고,
    /// 상태가 바뀌면 알린다.
    /// </summary>
    private void UpdateWritability(int pending)
    {
        // Between the marks the previous state is kept. With 64 and 32: 64 pending turns
        // writability off, 40 keeps it off, and 32 turns it back on.
        while (true)
        {
            var cur = Volatile.Read(ref _writable);
            var next = pending >= WriteBufferHighWaterMark
                ? 0
                : (pending <= WriteBufferLowWaterMark ? 1 : cur);

            // The compare-exchange lets only one thread fire the event for a given transition.
            if (next != cur && Interlocked.CompareExchange(ref _writable, next, cur) == cur)
                FireWritabilityChanged();

            // 집계 이후 대기 수가 바뀌었다면 새 값으로 다시 판정한다.
            var latest = Volatile.Read(ref _pendingWrites);
            // Stops only when the live count equals the value just judged. A change made meanwhile
            // by another thread is judged again.
            if (latest == pending) return;
            pending = latest;
        }
    }

    public override bool IsWritable => Volatile.Read(ref _writable) != 0;

    #endregion

    #region Fields

    protected Pipe Pipe => _pipe ??= _pipeOptions is not null ? new Pipe(_pipeOptions) : new();

    protected Channel<IReadOnlyRentedBuffer<byte>> SendChannel { get; init; }

    protected Channel<IReadOnlyRentedBuffer<byte>> ReceiveChannel { get; init; }

    protected CancellationTokenSource Cancellation { get; set; }

    #endregion

    public virtual int SendBufferSize
    {
        get => _sendBufferSize;
        set
        {
            // Sizes must be at least 1.
            if (value <= 0) throw new ArgumentOutOfRangeException(nameof(value), value, "버퍼 크기는 1 이상이어야 합니다.");

            AtomicExtensions.TryUpdateValue(ref _sendBufferSize, value);
        }
    }

    public virtual int ReadBufferSize
    {
        get => _readBufferSize;
        set
        {
            if (value <= 0) throw new ArgumentOutOfRangeException(nameof(value), value, "버퍼 크기는 1 이상이어야 합니다.");

            AtomicExtensions.TryUpdateValue(ref _readBufferSize, value);
        }
    }

    protected virtual Channel<IReadOnlyRentedBuffer<byte>> CreateSendChannel()
        => Channel.CreateUnbounded<IReadOnlyRentedBuffer<byte>>();

    /// <summary>
    /// Closes and cancels first, then completes both channels so nothing new arrives, then releases
    /// the buffers still queued.
    /// </summary>
    protected override void Dispose0()
    {
        Close();

        try { Cancellation.Cancel(); }
        catch (ObjectDisposedException) { }

        SendChannel.Writer.TryComplete();
        ReceiveChannel.Writer.TryComplete();

        while (SendChannel.Reader.TryRead(out var data)) { data.Release(); }
        while (ReceiveChannel.Reader.TryRead(out var data)) { data.Release(); }

        base.Dispose0();

        DoClose();

        // The token source and pools are released only after both loops end, because the loops
        // still wait on the token.
        Task.WhenAll((_sendLoopTask ?? Task.CompletedTask), (_receiveLoopTask ?? Task.CompletedTask)).ContinueWith((_, state) =>
        {
            var self = (AbstractTransport<TTransport>)state!;

            self.Cancellation.Dispose();
            self._readOperationPool.Clear();
            self._writeOperationPool.Clear();
        },
        this,
        CancellationToken.None,
        TaskContinuationOptions.ExecuteSynchronously,
        TaskScheduler.Default);
    }

    /// <summary>
    /// Takes no more received data and disposes once the receive loop has handed on what is
    /// queued, so data read before a peer's close reaches the pipeline before ChannelInactive. The
    /// disposal is queued on the event loop behind the reads the receive loop queued there.
    /// </summary>
    protected void DisposeAfterReceived()
    {
        ReceiveChannel.Writer.TryComplete();
        (_receiveLoopTask ?? Task.CompletedTask).ContinueWith(static (_, state) =>
        {
            var self = (AbstractTransport<TTransport>)state!;
            if (self.EventLoop is { } loop) loop.Execute(self.Dispose);
            else self.Dispose();
        }, this, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
    }

    private Task? _sendLoopTask;
    private Task? _receiveLoopTask;
    /// <summary>
    /// A size of -1 means ReadBufferSize. ReadPending is set even when the state change to
    /// ReadScheduled fails.
    /// </summary>
    protected virtual void DoBeginRead(int bufferSize = -1)
    {
        if (IsOpen == false) return;

        InvokeTransportContext(() =>
        {
            ReadPending = true;

            if (TrySetState(TransportState.ReadScheduled)) ScheduledRead(bufferSize == -1 ? ReadBufferSize : bufferSize);
        });
    }

    protected override void BeginReadInternal(int readSize = -1)
    {
        if (IsActive == false) return;

        DoBeginRead(readSize);
    }
    /// <summary>
    /// Any other type, or a segment with a null array, is dropped silently. A rented buffer, also
    /// one in an addressed envelope (sent with WriteTo), is disposed as soon as Write returns.
    /// </summary>
    public override void Write(object sample)
    {
        switch (sample)
        {
            case ReadOnlyMemory<byte> ro: Write(ro); break;
            case Memory<byte> mem: Write(mem); break;
            case byte[] bytes: Write(bytes.AsMemory()); break;
            case ArraySegment<byte> segment when segment.Array is not null: Write(segment.AsMemory()); break;
            case IReadOnlyRentedBuffer<byte> buf:
                using (buf) { Write(buf.ArraySegment.AsMemory(buf.ReaderIndex, buf.ReadableBytes)); }
                break;
            case IAddressedEnvelope<IReadOnlyRentedBuffer<byte>> env when this is IAddressableTransport addressable:
                using (env.Content) { addressable.WriteTo(env.Content.ArraySegment.AsMemory(env.Content.ReaderIndex, env.Content.ReadableBytes), env.Recipient); }
                break;
            default: return;
        }
    }

    protected override void FlushInternal() => Flush();

    protected virtual void Read0(int readSize = -1) => DoBeginRead(readSize);

    protected virtual void Flush0() { }

    protected virtual IReadOnlyRentedBuffer<byte> CreateSendBuffer(ReadOnlyMemory<byte> message)
        => RentedBuffer.Create(message);

    protected virtual void Write0(ReadOnlyMemory<byte> message)
    {
        EnqueueSend(CreateSendBuffer(message));
    }

    /// <summary>송신 대기열에 데이터를 넣는다. 앞서 기다리는 쓰기가 없고 채널에 바로 들어가면
    /// 대기 수를 늘리고, 그렇지 않으면 기다리는 쓰기 뒤에 잇는다.</summary>
    protected void EnqueueSend(IReadOnlyRentedBuffer<byte> data)
    {
        ArgumentNullException.ThrowIfNull(data);

        // 이미 기다리는 쓰기가 있으면 순서를 지키기 위해 그 뒤에 잇는다.
        if (Volatile.Read(ref _backpressurePending) == 0 &&
            SendChannel.Writer.TryWrite(data))
        {
            UpdateWritability(Interlocked.Increment(ref _pendingWrites));
        }
        else
        {
            ChainEnqueueSend(data);
        }
    }

    /// <summary>채널에 바로 들어가지 못한 쓰기를 `_backpressureTail` 뒤에 이어
    /// 앞선 쓰기가 끝난 뒤 `EnqueueSendAsync` 로 넣는다.</summary>
    private void ChainEnqueueSend(IReadOnlyRentedBuffer<byte> data)
    {
        // Raising the pending count and swapping the tail under one lock keeps concurrent
        // deferrals chained in order. It also makes later EnqueueSend calls defer.
        lock (_backpressureSync)
        {
            Interlocked.Increment(ref _backpressurePending);
            _backpressureTail = ChainEnqueueSendCore(_backpressureTail, data);
        }
    }

    private async Task ChainEnqueueSendCore(Task previous, IReadOnlyRentedBuffer<byte> data)
    {
        await previous.ConfigureAwait(false);
        // The decrement is in finally, so a failed or cancelled enqueue cannot block direct writes
        // forever.
        try { await EnqueueSendAsync(data).ConfigureAwait(false); }
        finally { Interlocked.Decrement(ref _backpressurePending); }
    }

    /// <summary>
    /// 쓰기 불가 상태로 둔 뒤 채널에 쓸 수 있을 때까지 기다렸다가 대기열에 넣는다.
    /// </summary>
    protected async Task EnqueueSendAsync(IReadOnlyRentedBuffer<byte> data)
    {
        ArgumentNullException.ThrowIfNull(data);

        // Reports not writable while waiting. UpdateWritability then re-judges with the real
        // count, so this reverts at once when that count is at or below the low mark.
        UpdateWritability(WriteBufferHighWaterMark);

        try
        {
            // 취소(`Cancellation`)되면 OperationCanceledException 이 던져져 아래 catch 에서 버퍼를 반환한다.
            while (await SendChannel.Writer.WaitToWriteAsync(Cancellation.Token))
            {
                if (SendChannel.Writer.TryWrite(data))
                {
                    UpdateWritability(Interlocked.Increment(ref _pendingWrites));
                    return;
                }

                // 다른 대기자가 먼저 쓰였으면 빈 자리를 다시 기다린다.
            }

            // 대기열이 닫혀 더는 쓸 수 없으면 버퍼를 반환한다.
            data.Release();
        }
        catch (Exception ex)
        {
            data.Release();
            // 전송이 닫히며 취소된 것은 평범한 종료이므로 기록하지 않는다.
            if (ex is not OperationCanceledException)
                WriteExceptionLog($"Send enqueue failed: {ex.Message}", ex);
        }
    }
    #region Write/Flush/Read
    /// <summary>
    /// Writes made while inactive are dropped without notice.
    /// </summary>
    public void Write(ReadOnlyMemory<byte> message)
    {
        if (IsActive == false) return;
        Operation.DoSuppressOperation(() => Write0(message));
    }

    public void Flush()
    {
        if (IsActive == false) return;
        Flush0();
    }

    public override void Read(int readSize = -1)
    {
        if (IsActive == false) return;
        Read0(readSize);
    }
    #endregion
    protected virtual int MaxWriteChunkSize => SendBufferSize;

    protected TEventArgs PrepareReadOperation<TEventArgs>(int bufferSize, Func<TEventArgs> factory)
        where TEventArgs : class, IEventArg
    {
        ArgumentNullException.ThrowIfNull(factory);

        // A new rented buffer of bufferSize becomes the UserToken; ReturnReadOperation disposes
        // it.
        var readOp = ReadOperationPool.Pop<TEventArgs>() ?? factory();
        var dataHolder = RentedBuffer.Create<byte>(bufferSize);
        readOp.UserToken = dataHolder;
        readOp.SetBuffer(dataHolder.GetMemory(bufferSize));

        return readOp;
    }

    protected TEventArgs PrepareWriteOperation<TEventArgs>(IReadOnlyRentedBuffer<byte> buffer, Func<TEventArgs> factory)
        where TEventArgs : class, IEventArg
    {
        ArgumentNullException.ThrowIfNull(buffer);
        ArgumentNullException.ThrowIfNull(factory);

        var writeOp = WriteOperationPool.Pop<TEventArgs>() ?? factory();
        writeOp.UserToken = buffer;
        var seg = buffer.ArraySegment;
        // One operation covers at most MaxWriteChunkSize bytes from ReaderIndex. For example,
        // 100000 readable bytes with a 32768 chunk gives a first operation of 32768 bytes.
        writeOp.SetBuffer(seg.AsMemory(buffer.ReaderIndex,
                                       Math.Min(buffer.ReadableBytes, MaxWriteChunkSize)));

        return writeOp;
    }

    protected void ReturnReadOperation(IEventArg readOp)
    {
        ArgumentNullException.ThrowIfNull(readOp);

        // The buffer is detached before disposal, so the pooled operation keeps no reference to
        // released memory.
        if (readOp.UserToken is IRentedBuffer<byte> rb) { readOp.SetBuffer(Memory<byte>.Empty); rb.Dispose(); readOp.UserToken = null; }

        // 연산을 완료 상태로 만든 뒤 풀에 반환한다.
        readOp.Complete();
        ReadOperationPool.Push(readOp);
    }

    /// <summary>
    /// UserToken is left as is; releasing the written buffer stays with the caller.
    /// </summary>
    protected void ReturnWriteOperation(IEventArg writeOp)
    {
        ArgumentNullException.ThrowIfNull(writeOp);

        writeOp.Complete();
        WriteOperationPool.Push(writeOp);
    }

    protected void ClearReadPending() => ReadPending = false;

    protected virtual Task SendBufferAsync(IReadOnlyRentedBuffer<byte> buf) => Task.CompletedTask;

    private void StartSendLoop()
    {
        if (_sendLoopTask is not null) return;
        var token = Cancellation.Token;

        // Every item is disposed after the send attempt, and it is not sent while inactive. The
        // finally keeps _pendingWrites balanced even when sending throws.
        _sendLoopTask = Task.Run(async () =>
        {
            try
            {
                while (true)
                {
                    while (SendChannel.Reader.TryRead(out var data))
                    {
                        try
                        {
                            using var _data = data;
                            if (IsActive) await SendBufferAsync(_data);
                        }
                        catch (Exception ex) { WriteExceptionLog($"SendError: {ex.Message}", ex); }
                        finally { UpdateWritability(Interlocked.Decrement(ref _pendingWrites)); }
                    }

                    // Ends the loop once the channel is completed and empty.
                    if (await SendChannel.Reader.WaitToReadAsync(token) == false) break;
                }
            }
            catch (OperationCanceledException) { }
        });
    }

    private void StartReceiveLoop()
    {
        if (_receiveLoopTask is not null) return;
        var token = Cancellation.Token;

        // Items passed to FireRawDataReceived are not released here; when inactive they are
        // released instead. FireReadCompleted fires once per drained batch that delivered
        // anything.
        _receiveLoopTask = Task.Run(async () =>
        {
            try
            {
                while (await ReceiveChannel.Reader.WaitToReadAsync(token))
                {
                    var any = false;
                    while (ReceiveChannel.Reader.TryRead(out var data))
                    {
                        try
                        {
                            if (IsActive)
                            {
                                FireRawDataReceived(data);
                                any = true;
                            }
                            else { data.Release(); }
                        }
                        catch (Exception ex) { WriteExceptionLog($"Receive Caught : {ex.Message}", ex); }
                    }

                    if (any) FireReadCompleted();
                }
            }
            catch (OperationCanceledException) { }
        });
    }

    protected virtual void ScheduledRead(int bufferSize = 4096) { }

    protected bool DoWrite(IEventArg writeOp)
    {
        if (TrySetState(TransportState.WriteScheduled))
        {
            var started = false;
            try
            {
                started = ScheduledWrite(writeOp);
            }
            finally
            {
                // Resets WriteScheduled when ScheduledWrite returns false or throws, so a start
                // that never happened does not leave the state set.
                if (!started) ResetState(TransportState.WriteScheduled);
            }
            return started;
        }
        return false;
    }

    /// <summary>
    /// The default reports nothing started, so DoWrite undoes the state change.
    /// </summary>
    protected virtual bool ScheduledWrite(IEventArg obj) => false;

}
