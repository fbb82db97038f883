using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace ElviLor.Enc.Net
{
    /// <summary>
    /// 고성능 비동기 메시지 처리 큐.
    /// 단일 쓰레드 소비와 다중 핸들러 브로드캐스팅을 통해 무결성을 보장하며 드랍 이벤트를 지원합니다.
    /// </summary>
    public class AsyncBufferedQueue<T> : IAsyncBufferedQueue<T>, IDisposable
    {
        #region #### 필드 ####

        private bool _disposed;

        private readonly Channel<T> _queue;
        private readonly ConcurrentDictionary<string, IItemHandler<T>> _handlers;

        private readonly CancellationTokenSource _cancellation;
        private readonly Task _task;
        #endregion

        #region #### 속성 ####
        /// <inheritdoc/>
        public Action<T>? DropHandler { get; set; }
        #endregion

        #region #### 생성자 ####

        /// <summary> 초기화 </summary>
        public AsyncBufferedQueue()
        {
            // Unbounded, so TryWrite fails only after the writer is completed; SingleReader
            // matches the one consuming loop.
            _queue = Channel.CreateUnbounded<T>(new UnboundedChannelOptions { SingleReader = true });
            _handlers = new ConcurrentDictionary<string, IItemHandler<T>>();

            _cancellation = new CancellationTokenSource();
            // The consumer loop starts at construction and runs until the channel completes or the
            // token is cancelled.
            _task = Task.Run(() => ProcessQueueAsync(_cancellation.Token));
        }
        #endregion

        #region #### 공개 메서드 ####
        /// <summary> 큐를 소비하는 단일 루프 </summary>
        private async Task ProcessQueueAsync(CancellationToken token)
        {
            try
            {
                // 1단계: 데이터가 있을 때까지 비동기로 대기 (채널 종료 시 루프 종료)
                while (!token.IsCancellationRequested && await _queue.Reader.WaitToReadAsync(token).ConfigureAwait(false))
                {
                    // 2단계: 데이터가 쌓여 있는 만큼 계속해서 꺼내서 처리 (취소 후에는 Dispose가 남은 항목을 가져감)
                    while (!token.IsCancellationRequested && _queue.Reader.TryRead(out var item))
                    {
                        // Each item goes to every handler in turn, awaited one after another; a
                        // handler added or removed meanwhile may or may not see the current item.
                        foreach (var handler in _handlers.Values)
                        {
                            // A failing handler does not keep the item from the remaining
                            // handlers.
                            try { await handler.ProcessAsync(item).ConfigureAwait(false); }
                            catch (OperationCanceledException) when (token.IsCancellationRequested) { return; }
                            catch { /* 핸들러 예외 무시 */ }
                        }
                    }
                }
            }
            catch (OperationCanceledException) { }
        }

        /// <inheritdoc/>
        public void RegisterHandler(IItemHandler<T> handler)
        {
            ArgumentNullException.ThrowIfNull(handler);

            // A handler with the same Name replaces the earlier one.
            _handlers[handler.Name] = handler;
        }

        /// <inheritdoc/>
        public void UnregisterHandler(IItemHandler<T> handler)
        {
            ArgumentNullException.ThrowIfNull(handler);

            UnregisterHandler(handler.Name);
        }

        /// <inheritdoc/>
        public void UnregisterHandler(string name) => _handlers.TryRemove(name, out _);

        /// <inheritdoc/>
        public Task<bool> SendAsync(T item) => Task.FromResult(_queue.Writer.TryWrite(item));

        /// <inheritdoc/>
        public bool Post(T item) => _queue.Writer.TryWrite(item);
        #endregion

        #region #### 그 외 ####

        /// <summary> GC 수집 시 관리 리소스 해제 구현 메서드 </summary>
        public void Dispose()
        {
            // Dispose(true) completes the writer, waits up to 2 seconds for the loop, then cancels
            // and drains any leftovers.
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary> 실제 리소스 해제 메서드 </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing.
            if (_disposed) { return; }

            _disposed = true;

            if (disposing)
            {
                // 1. 채널 쓰기 종료 신호 전송
                _queue.Writer.TryComplete();

                // 2. 마지막 메시지 유실 방지를 위해 종료를 일정 시간 대기
                if (!_task.Wait(TimeSpan.FromSeconds(2)))   // 제한 시간 경과시 강제 취소
                {
                    // 3. 대기 중인 토큰 강제 취소
                    _cancellation.Cancel();

                    // 4. 유실 처리 핸들러 통지
                    if (DropHandler is not null)
                    {
                        // Reached only after the 2-second wait times out; items still queued go to
                        // DropHandler, and its exceptions are ignored.
                        while (_queue.Reader.TryRead(out var item))
                        {
                            try { DropHandler(item); }
                            catch { }
                        }
                    }
                }

                // The token source is disposed only once the loop has ended, so the loop never
                // reads a disposed token.
                _task.ContinueWith(static (_, state) => ((CancellationTokenSource)state!).Dispose()
                                 , _cancellation, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            }
        }
        #endregion
    }
}
