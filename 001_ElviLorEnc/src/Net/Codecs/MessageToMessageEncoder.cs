using System;
using System.Threading.Tasks;

using System.Collections.Generic;

namespace ElviLor.Enc.Net.Codecs
{
    /// <summary>
    /// 인코더 구현 시 확장되는 추상 인코더
    /// </summary>
    public abstract class MessageToMessageEncoder<T> : ChannelHandlerAdapter<MessageToMessageEncoder<T>>
    {
        /// <summary>
        /// 인코딩 가능 타입 유무 확인
        /// </summary>
        /// <param name="msg">전송 대상 메시지</param>
        /// <returns>true: Encoding, false: Invalid</returns>
        public virtual bool AcceptOutboundMessage(object msg)
            => msg is T;

        /// <summary>
        /// 전송 대기열에 메시지 작성을 요청합니다. 인코딩 결과는 다음 핸들러로 전달됩니다.
        /// 인코딩 후 원본 메시지가 IDisposable이면 Dispose가 한 번 호출됩니다.
        /// </summary>
        /// <param name="context">Context to encode</param>
        /// <param name="message">전송 대상 메시지</param>
        public override Task WriteAsync(IChannelHandlerContext context, object message)
        {
            // NOTE: NullReferenceException, InvalidCastException, ObjectDisposedException, EncoderException

            if (context == null || message == null)
            {
                // A null message is dropped with a completed task rather than passed downstream.
                return Task.CompletedTask;
            }

            // Stays null until a message is accepted. DisposeOutputs ignores null.
            List<object> output = null;

            try
            {
                if (!AcceptOutboundMessage(message))
                {
                    return context.WriteAsync(message);
                }

                output = [];
                var castedMessage = (T)message;

                try
                {
                    Encode(context, castedMessage, output);
                }
                finally
                {
                    // Runs before the empty-output check, so a message that produced nothing is
                    // still disposed.
                    if (castedMessage is IDisposable disposable)
                    {
                        disposable.Dispose();
                    }
                }

                if (output.Count == 0)
                {
                    // Zero outputs is an error, because the write would otherwise complete without
                    // sending anything.
                    throw new Exceptions.EncoderException(GetType().Name + " must produce at least one message.");
                }

                return WriteOutputsAsync(context, output);
            }
            catch (Exceptions.EncoderException e)
            {
                // On any failure, outputs made so far and not yet handed on are disposed so pooled
                // buffers are returned.
                DisposeOutputs(output);

                return TaskEx.FromException(e);
            }
            catch (InvalidCastException e)  // on (T)message
            {
                DisposeOutputs(output);

                return TaskEx.FromException(new Exceptions.EncoderException(e));
            }
            catch (ObjectDisposedException e) // on context.WriteAsync(...)
            {
                DisposeOutputs(output);
                return TaskEx.FromException(new Exceptions.EncoderException(e));
            }
            catch (Exception e) when (e is not Exceptions.EncoderException) // on context.WriteAsync(...)
            {
                DisposeOutputs(output);

                return TaskEx.FromException(new Exceptions.EncoderException(e));
            }
        }

        /// <summary>
        /// 메시지 인코딩이 중간에 실패하면 이미 만들어진 인코딩 결과물(IDisposable IRentedBuffer 등)이 풀에 반환되지 않고 누수(Leak)되는 것을 막습니다.
        /// </summary>
        private static void DisposeOutputs(List<object> output)
        {
            if (output == null)
            {
                return;
            }
            foreach (object o in output)
            {
                (o as IDisposable)?.Dispose();
            }
        }

        private static Task WriteOutputsAsync(IChannelHandlerContext context, List<object> output)
        {
            // A single output returns the downstream task directly, with no WhenAll.
            if (output.Count == 1)
            {
                return context.WriteAsync(output[0]);
            }

            var tasks = new Task[output.Count];
            for (var i = 0; i < output.Count; i++)
            {
                // Writes are issued in list order. The combined task completes when all finish and
                // faults if any of them faults. An output handed on is cleared from the list, so a
                // later synchronous failure disposes only the outputs not yet handed on.
                tasks[i] = context.WriteAsync(output[i]);
                output[i] = null;
            }

            return Task.WhenAll(tasks);
        }

        /// <summary>
        /// 메시지를 하나 이상의 출력 메시지로 인코딩합니다.
        /// 원본 메시지는 인코딩 후 IDisposable이면 Dispose되므로, 원본을 output에 그대로 넣지 마십시오.
        /// </summary>
        /// <param name="context">다음 핸들러(<see cref="IChannelHandler"/>) 및 Transport 정보에 접근하기 위한 컨텍스트입니다.</param>
        /// <param name="message">전송 대상 메시지</param>
        /// <param name="output">인코딩 결과 메시지 목록입니다. 비어 있으면 EncoderException이 발생합니다.</param>
        public abstract void Encode(IChannelHandlerContext context, T message, IList<object> output);
    }
}
