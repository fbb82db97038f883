using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace ElviLor.Enc.Net.Codecs.Transformation
{
    /// <summary> 이진 데이터 인코딩 기반 스키마 등록 기능 보완 추상 클래스 </summary>
    public abstract class AbstractObjectToBinaryFileTransformation : ChannelHandlerAdapter<AbstractObjectToBinaryFileTransformation>
    {
        #region #### 필드 ####

        /// <summary>
        /// Keyed by exact runtime type; ChannelRead looks up message.GetType(), so a schema for a
        /// base type does not match derived messages.
        /// </summary>
        private readonly ConcurrentDictionary<Type, BinaryRecorderSchema> _recorders = [];

        /// <summary> 마지막 기록 작업 (순차 기록 연결용) </summary>
        private Task _recordTail = Task.CompletedTask;

        #endregion
        #region #### 공개 메서드 ####

        #region [주요 기능]

        /// <summary> 메시지를 바이트 버퍼로 인코딩 </summary>
        protected abstract IReadOnlyRentedBuffer<byte> Encode(object message);

        /// <summary> 인코딩, 기록에 대한 스키마 등록 구현 메서드 </summary>
        public virtual bool AddRecorder(BinaryRecorderSchema schema)
        {
            // A schema without a target type cannot be keyed and is rejected.
            if (schema.TargetType == null) { return false; }

            // 이미 등록된 스키마인 경우 제거 (대기중인 기록 작업이 끝난 뒤 해제)
            if (_recorders.TryRemove(schema.TargetType, out var old)) { _recordTail.ContinueWith(_ => old.Dispose(), TaskScheduler.Default); }

            // 스키마 등록
            if (_recorders.TryAdd(schema.TargetType, schema))
            {
                // Initialize runs only for the schema that was actually stored.
                schema.Initialize();
                return true;
            }

            return false;
        }

        /// <summary> 지정동 타입에 대한 스키마 가져오기 기능 구현 메서드 </summary>
        public virtual BinaryRecorderSchema? GetRecorder(Type targetType) =>
            _recorders.TryGetValue(targetType, out var schema) ? schema : null;

        /// <summary> 스키마 제거 구현 메서드 </summary>
        public virtual bool RemoveRecorder(Type targetType)
        {
            if (_recorders.TryRemove(targetType, out var schema))
            {
                // 대기중인 기록 작업이 끝난 뒤 해제
                _recordTail.ContinueWith(_ => schema.Dispose(), TaskScheduler.Default);
                return true;
            }

            return false;
        }

        #endregion

        #region [채널 상태 전이 및 명령 제어]

        /// <summary> 대상 객체 또는 이벤트 수신시 호출되는 메서드 </summary>
        public override void ChannelRead(IChannelHandlerContext context, object message)
        {
            // A null context or message is neither recorded nor forwarded.
            if (context is null || message is null) { return; }

            // 타입에 해당하는 스키마 존재 유무 확인
            var recorder = GetRecorder(message.GetType());
            // Messages are encoded only while their schema is recording; otherwise they pass
            // through untouched.
            if (recorder is not null && recorder.IsRecording)
            {
                // 인코딩
                var buffer = Encode(message);

                // Chaining 쓰기 위함
                _recordTail = ChainRecordAsync(_recordTail, context, recorder, buffer);
            }

            // The message is forwarded at once, before its chained write has finished, and whether
            // or not it was recorded.
            context.FireChannelRead(message);
        }

        /// <summary> 연쇄적 데이터 기록 </summary>
        private static async Task ChainRecordAsync(Task previous, IChannelHandlerContext context, BinaryRecorderSchema recorder, IReadOnlyRentedBuffer<byte> buffer)
        {
            // 이전 기록 작업(큐에서 대기중인 작업)이 끝나길 기다림 (Await Previous)
            try { await previous.ConfigureAwait(false); } catch { /* 이전 작업 실패해도 무시하고 진행 */ }

            // A failed write is reported to the pipeline but does not stop the chain, because the
            // next write swallows the previous task's outcome.
            try
            {
                // 데이터 기록
                await recorder.RecordAsync(buffer.WrittenMemory).ConfigureAwait(false);
            }
            catch (Exception e) { context.FireExceptionCaught(e); }
            finally { buffer.Dispose(); }
        }

        /// <summary> 해당 핸들러가 파이프라인에서 제거될 때 호출됩니다. </summary>
        public override void HandlerRemoved(IChannelHandlerContext context)
        {
            // Recorders are detached before the base removal runs; their disposal waits for the
            // pending writes.
            ClearRecorders();
            base.HandlerRemoved(context);
        }
        #endregion

        #region [자원 해제부]

        /// <summary> 모든 기록 스키마 제거 </summary>
        private void ClearRecorders()
        {
            var list = new List<BinaryRecorderSchema>();
            foreach (var type in _recorders.Keys)
            {
                if (_recorders.TryRemove(type, out var schema)) { list.Add(schema); }
            }

            // Nothing was registered, so there is nothing to dispose after the tail.
            if (list.Count == 0) { return; }

            // 마지막 기록 작업 완료 후 일괄 해제
            _recordTail.ContinueWith(static (_, state) =>
            {
                // Runs after the last chained write ends, successfully or not, so no in-flight
                // write touches a disposed schema.
                foreach (var recorder in (List<BinaryRecorderSchema>)state!)
                {
                    try { recorder.Dispose(); }
                    catch (Exception e) { Trace.TraceError($"[BinaryFileTransformation] 기록 스키마 해제 실패: {e}"); }
                }
            }, list, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
        }

        protected override void DisposeManagedResources()
        {
            ClearRecorders();
            base.DisposeManagedResources();
        }

        #endregion
        #endregion
    }
}
