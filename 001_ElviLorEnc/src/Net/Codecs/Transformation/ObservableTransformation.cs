using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ElviLor.Enc.Net.Codecs.Transformation
{
    /// <summary> ReactiveX(Rx) 라이브러리와 .NET Core 네트워크 파이프라인을 연결하는 핸들러 </summary>
    public class ObservableTransformation : ChannelHandlerAdapter<ObservableTransformation>
    {
        #region #### 필드 ####

        /// <summary> 내부 원천 Subject (OnCompleted 전송을 위해 보관) </summary>
        private readonly Subject<object> _innerSubject;
        /// <summary> 데이터 통지 채널 </summary>
        private readonly ISubject<object> _subject;
        /// <summary> 외부 노출용 이벤트 스트림 </summary>
        private readonly IObservable<object> _source;
        /// <summary>
        /// Kept so ChannelRead knows whether delivery crosses to another thread and needs an extra
        /// reference.
        /// </summary>
        private readonly IScheduler? _scheduler;

        #endregion
        #region #### 생성자 ####

        /// <inheritdoc/>
        public ObservableTransformation(IScheduler? scheduler = null)
        {
            _innerSubject = new Subject<object>();
            // Synchronize serializes OnNext, which matters because this handler is sharable across
            // pipelines.
            _subject = Subject.Synchronize(_innerSubject);
            _scheduler = scheduler;
            // With a scheduler, subscribers receive messages on that scheduler rather than on the
            // event loop thread.
            _source = scheduler is null ? _subject : _subject.ObserveOn(scheduler);
        }
        #endregion

        #region #### 공개 메서드 ####

        /// <summary> 타입별 이벤트 구독 </summary>
        public IObservable<T> Observe<T>() where T : class => _source.Where(static v => v is T).Select(static v => (T)v);

        /// <summary> 특정 타입 이벤트 구독 </summary>
        public IObservable<object> Observe(Type type) => _source.Where(v => v?.GetType() == type);
        #endregion

        #region #### 그 외 ####

        #region ✦ [채널 상태 전이 및 명령 제어]

        /// <summary> 메시지 수신 시 Rx 스트림으로 Emit </summary>
        public override void ChannelRead(IChannelHandlerContext context, object message)
        {
            // After disposal messages skip the stream but are still passed down the pipeline.
            if (!IsDisposed)
            {
                // [ZeroCopy & Concurrency]
                // 다른 스레드(Schedule)로 넘길 경우, Netty 버퍼라면 참조 카운트 증가 필수
                var retainedRef = _scheduler is not null ? message as IReferenceCounted : null;
                // An extra reference is taken only when a scheduler moves delivery to another
                // thread.
                retainedRef?.Retain();

                // The subject can be disposed between the check above and this call.
                try { _subject.OnNext(message); }
                catch (ObjectDisposedException)
                {
                    // 방금 디스포스됨 → 참조 취소
                    retainedRef?.Release();
                    retainedRef = null;
                }

                if (retainedRef is not null)
                {
                    // The release is queued after OnNext, so on a scheduler that runs work in
                    // order it runs after subscribers have seen the message.
                    _scheduler!.Schedule(retainedRef, static (_, state) =>
                    {
                        state.Release();    // 참조 해제
                        return Disposable.Empty;    // Rx Disposable 객체 반환
                    });
                }
            }

            context?.FireChannelRead(message);
        }
        #endregion

        #region ✦ [속성]

        /// <summary> 핸들러의 공유(재사용) 여부 반환 </summary>
        /// <remarks> true인 경우 여러 Pipeline에서 인스턴스를 재사용할 수 있습니다. </remarks>
        public override bool IsSharable => true;
        #endregion

        #region ✦ [자원 해제부]

        protected override void DisposeManagedResources()
        {
            // Completion is sent before disposal so subscribers get OnCompleted rather than
            // silently losing the stream.
            _subject.OnCompleted();
            _innerSubject.Dispose();
            base.DisposeManagedResources();
        }
        #endregion
        #endregion
    }
}
