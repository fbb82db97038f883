/*
 * Turns inbound channel messages into a hot observable: ChannelRead posts each message to a
 * BufferBlock, and one published source, connected in the constructor, drains it on the scheduler
 * and pushes each item to every subscriber. Because the source is already running, a subscriber
 * receives only messages emitted after it subscribes.
 */
using ElviLor.Enc.Common;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks.Dataflow;

namespace ElviLor.Enc.Net
{
    public class ObservableTransformation : ChannelHandlerAdapter, IDisposable
    {
        IInternalLogger Logger = InternalLoggerFactory.GetInstance<ObservableTransformation>();


        readonly IDisposable _token;
        readonly BufferBlock<object> _queue = new BufferBlock<object>();
        readonly IConnectableObservable<object> _source;
        readonly CancellationTokenSource _cancellationTokenSource;
        readonly EventLoopScheduler _ownScheduler;

        public ObservableTransformation(IScheduler scheduler = null)
        {
            // Without a scheduler, a dedicated EventLoopScheduler thread drains the queue; it is
            // disposed with this transformation.
            scheduler ??= _ownScheduler = new EventLoopScheduler();
            this._cancellationTokenSource = new CancellationTokenSource();
            _source = GetObservable()
                     .SubscribeOn(scheduler)
                     .Publish();

            _token = _source.Connect();
        }
        private IObservable<object> GetObservable()
        {
            return Observable.Create<object>(async observer =>
            {
                // OutputAvailableAsync returns false once the queue is completed and empty, which
                // ends the loop and completes the stream.
                while (!_cancellationTokenSource.IsCancellationRequested && await _queue.OutputAvailableAsync(_cancellationTokenSource.Token)) {
                    var message = await _queue.ReceiveAsync(_cancellationTokenSource.Token);
                    observer.OnNext(message);
                }

                observer.OnCompleted();
                return Disposable.Create(() => {
                    Logger.Info("[ObservableTransformation] => Observable Completed");
                    return;
                });
            });
        }

        public override void ChannelRead(IChannelHandlerContext context, object message)
        {
            // After Dispose has completed the queue, Post declines the message and it is not
            // delivered.
            _queue.Post(message);
        }

        /// <summary>
        /// One instance may sit in several pipelines; all of them feed the same queue and stream.
        /// </summary>
        public override bool IsSharable => true;
        
        /// <summary>
        /// Observe&lt;T&gt; matches T and its subtypes, while Observe(Type) compares the exact
        /// runtime type, so a derived message passes the first but not the second.
        /// </summary>
        public IObservable<T> Observe<T>() where T : class =>
            _source
                .Where(v => v is T)
                .Cast<T>()
            ;

        public IObservable<object> Observe(Type t) =>
            _source
                .Where(v => v.GetType() == t)
            ;

        public void Dispose()
        {
            // Cancelling and completing the queue end the drain loop before the token source goes.
            _cancellationTokenSource.Cancel();
            _queue.Complete();
            _token.Dispose();
            _cancellationTokenSource.Dispose();
            _ownScheduler?.Dispose();
        }
    }

}
