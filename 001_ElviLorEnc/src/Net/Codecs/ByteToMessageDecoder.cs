/*
 * Collects incoming byte buffers into one contiguous rented buffer and calls the subclass's Decode
 * on it until it stops making progress, firing each message it produces down the pipeline.
 * ChannelRead appends the input through Accumulate and runs CallDecode, then releases the buffer
 * if it is fully consumed and forwards the outputs. ChannelReadComplete compacts away consumed
 * bytes and may request another read when nothing was decoded. ChannelInactive runs a final
 * CallDecode plus DecodeLast before disposing the buffer, and HandlerRemoved passes any undecoded
 * bytes on as a raw buffer. All decoding state lives in instance fields, which is why the
 * constructor rejects sharable subclasses.
 */
using System;
using System.Collections.Generic;

using ElviLor.Enc.Net;
using ElviLor.Enc.Net.Codecs.Exceptions;

namespace ElviLor.Enc.Net.Codecs
{
    public abstract class ByteToMessageDecoder : ChannelHandlerAdapter<ByteToMessageDecoder>
    {
        /// <summary>
        /// Received bytes that Decode has not yet consumed. Null when nothing is pending;
        /// Accumulate creates it on demand and it is disposed once it is empty.
        /// </summary>
        private IWritableRentedBuffer<byte> _accumulation;
        /// <summary>
        /// Set when the last ChannelRead produced no messages. ChannelReadComplete clears it and,
        /// if auto-read is off, issues a manual Read.
        /// </summary>
        private bool _decodeWasNull;
        /// <summary>
        /// ChannelRead takes this list and nulls the field while the list is in use. A reentrant
        /// ChannelRead during firing therefore gets a fresh list instead of sharing this one.
        /// </summary>
        private List<object> _outputCache; // Reusable output container (sync sole user)

        /// <summary>
        /// Lower bound on a new accumulation buffer's capacity, so a 10-byte first read still
        /// allocates 256 bytes.
        /// </summary>
        private const int MinimumAccumulationCapacity = 256;

        /// <summary>누적 버퍼 상한(바이트).
        /// 소비되지 않는 데이터로 인한 무제한 증가(OOM)를 막습니다(기본 16MB).
        /// 상한 초과 시 DecoderException을 전파합니다.</summary>
        public int MaxAccumulationBytes { get; set; } = 16777216;

        /// <summary>
        /// 생성자
        /// </summary>
        protected ByteToMessageDecoder()
        {
            // The accumulation fields belong to one byte stream, so a shared instance would mix
            // the bytes of different channels.
            if (IsSharable)
            {
                throw new InvalidOperationException("Decoders inheriting from ByteToMessageDecoder cannot be sharable.");
            }
        }

        /// <summary>
        /// true 시: 한 번의 디코딩 호출에서 메시지를 하나만 만듭니다, false(기본값): 읽을 수 있는 만큼 모두 디코딩합니다.
        /// </summary>
        public bool SingleDecode { get; set; } = false;

        /// <summary>
        /// 누적 버퍼의 실제 읽기 가능 바이트 수(읽지 않은 과거 버퍼 "+ 이번에 들어온 데이터").
        /// </summary>
        protected int ActualReadableBytes => InternalBuffer.ReadableBytes;

        /// <summary>
        /// 누적된 데이터 읽기 전용 뷰(없으면 RentedBuffer.Empty — 소유권/읽기 인덱스 이동 계약 유지).
        /// </summary>
        protected IReadOnlyRentedBuffer<byte> InternalBuffer => _accumulation ?? RentedBuffer.Empty;

        /// <summary>
        /// 버퍼에서 메시지 단위 프레임(분리 지점)을 찾아 메시지로 변환합니다.
        /// </summary>
        public abstract void Decode(IChannelHandlerContext context, IReadOnlyRentedBuffer<byte> input, IList<object> output);


        /// <summary>
        /// Unread bytes from ReaderIndex onward are wrapped in a new buffer and passed on, so the
        /// next handler still receives data this decoder never consumed.
        /// </summary>
        public override void HandlerRemoved(IChannelHandlerContext context)
        {
            IWritableRentedBuffer<byte> buffer = _accumulation;
            _accumulation = null; // Clear first to prevent double dispose

            if (buffer is not null)
            {
                if (buffer.ReadableBytes > 0)
                {
                    IReadOnlyRentedBuffer<byte> bytes = RentedBuffer.Create(buffer[buffer.ReaderIndex..]);
                    buffer.Dispose(); // Dispose buffer before firing to avoid double dispose if pipeline/handlers dispose
                    context?.FireChannelRead(bytes);
                }
                else
                    buffer.Dispose();
            }

            // Read-complete is fired even when no leftover bytes were forwarded. The subclass hook
            // runs last.
            context?.FireChannelReadComplete();
            HandlerRemovedInternal(context);
        }

        /// <summary>
        /// Subclass hook, called at the end of HandlerRemoved after leftover bytes have been
        /// forwarded.
        /// </summary>
        protected virtual void HandlerRemovedInternal(IChannelHandlerContext context) { }

        /// <summary>
        /// Only IReadOnlyRentedBuffer&lt;byte&gt; messages are decoded; anything else passes
        /// through unchanged. A null context makes the call a no-op.
        /// </summary>
        public override void ChannelRead(IChannelHandlerContext context, object message)
        {
            if (context is null)
            {
                return;
            }

            // 정확한 캐스팅을 시도합니다. (패턴 매칭)
            if (message is IReadOnlyRentedBuffer<byte> buffer)
            {
                // 재진입 시에는 새 List를 사용하고, 그 외에는 캐시된 List를 재사용합니다.
                List<object> output = _outputCache ?? [];
                _outputCache = null;
                try
                {
                    // When the cap is exceeded, Accumulate throws DecoderException after it has
                    // already disposed and cleared the accumulation.
                    Accumulate(buffer);

                    // The accumulation stays null when the very first input was empty, so decoding
                    // is skipped.
                    if (_accumulation is not null)
                    {
                        CallDecode(context, _accumulation, output);
                    }
                }
                catch(DecoderException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // Other failures from Accumulate or Decode are wrapped in DecoderException.
                    // The finally block still forwards whatever was decoded before the failure.
                    throw new DecoderException(ex);
                }
                finally
                {
                    // A fully consumed accumulation is released here, so the next read starts with
                    // a fresh buffer.
                    if (_accumulation is not null && !_accumulation.IsReadable)
                    {
                        _accumulation.Dispose();
                        _accumulation = null;
                    }

                    // Example: a 3-byte fragment of a 10-byte frame yields no outputs, which sets
                    // the flag, and ChannelReadComplete then asks for more data.
                    _decodeWasNull = output.Count == 0;

                    foreach (object t in output)
                    {
                        context.FireChannelRead(t);
                    }
                    output.Clear();
                    // The list goes back to the cache only after firing, so reentrant calls made
                    // during firing never use it.
                    _outputCache = output; // Input buffers are disposed by pipeline or application
                }
            }
            else
            {
                context.FireChannelRead(message);
            }
        }

        public override void ChannelReadComplete(IChannelHandlerContext context)
        {
            // Compaction runs before the read request and before read-complete propagates.
            DiscardSomeReadBytes();

            if (_decodeWasNull)
            {
                _decodeWasNull = false;
                // With auto-read off, no more data arrives unless requested. A read that produced
                // no message therefore triggers one explicit Read to fetch the rest of the frame.
                if (context?.Transport?.AutoRead == false)
                {
                    context?.Read();
                }
            }

            context?.FireChannelReadComplete();
        }

        /// <summary>
        /// Disposes the buffer if nothing is left and returns if nothing has been consumed yet.
        /// Otherwise it moves the unread tail to offset 0 of a new buffer. Example: 1000 bytes
        /// written with ReaderIndex 900 gives a new buffer of capacity max(100, 256) = 256 holding
        /// the 100 unread bytes.
        /// </summary>
        protected void DiscardSomeReadBytes()
        {
            if (_accumulation is null)
            {
                return;
            }

            if (_accumulation.ReadableBytes == 0)
            {
                _accumulation.Dispose();
                _accumulation = null;
                return;
            }

            // A ReaderIndex of 0 means no consumed bytes come before the data, so copying would
            // free nothing.
            if (_accumulation.ReaderIndex == 0)
            {
                return;
            }

            // 남은 데이터만 새 버퍼로 복사하여 "읽은 부분"을 영구 폐기(필수 정책)
            IWritableRentedBuffer<byte> newBuffer = RentedBuffer.Create(Math.Max(_accumulation.ReadableBytes, MinimumAccumulationCapacity), zero: true);
            newBuffer.Write(_accumulation.WrittenMemory[_accumulation.ReaderIndex..], 0);

            _accumulation.Dispose();
            _accumulation = newBuffer;
        }

        /// <summary>
        /// On close, the remaining bytes get a normal decode pass and then DecodeLast, and the
        /// accumulation is disposed. Collected messages are fired, read-complete is fired only if
        /// something was produced, and inactive is always forwarded, even after a decode failure.
        /// </summary>
        public override void ChannelInactive(IChannelHandlerContext context)
        {
            List<object> output = new List<object>();
            try
            {
                if (_accumulation is not null)
                {
                    CallDecode(context, _accumulation, output);
                    DecodeLast(context, _accumulation, output);
                }
                else
                {
                    // DecodeLast is still called with the empty buffer, so an override can emit a
                    // final message with no pending bytes.
                    DecodeLast(context, RentedBuffer.Empty, output);
                }
            }
            catch (DecoderException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new DecoderException(exception);
            }
            finally
            {
                _accumulation?.Dispose();
                _accumulation = null;

                foreach (object message in output)
                {
                    context?.FireChannelRead(message);
                }

                if (output.Count > 0)
                {
                    context?.FireChannelReadComplete();
                }

                context?.FireChannelInactive();
            }
        }

        /// <summary>
        /// 입력 버퍼에서 더 이상 진행이 없을 때까지 Decode를 반복 호출합니다.
        /// </summary>
        /// <param name="context">ChannelReadHandler Context</param>
        /// <exception cref="DecoderException"></exception>
        protected virtual void CallDecode(IChannelHandlerContext context, IReadOnlyRentedBuffer<byte> input, IList<object> output)
        {
            // A null context ends decoding without touching the input.
            if(context == null)
            {
                return;
            }

            try
            {
                // The loop ends when Decode neither emits nor consumes, when the handler is
                // removed, or after the first message if SingleDecode is set.
                while (input.IsReadable)
                {
                    int outSize = output.Count;
                    int oldInputLength = input.ReadableBytes;
                    Decode(context, input, output);

                    // Check if this handler was removed before continuing the loop.
                    // If it was removed, it is not safe to continue to operate on the buffer.
                    //
                    // See:
                    // - https://github.com/netty/netty/issues/4635
                    if (context.Removed)
                    {
                        break;
                    }

                    // When no message was produced and bytes were consumed (for example, skipped),
                    // the loop runs again. If nothing changed, Decode needs more data, so the loop
                    // stops instead of spinning.
                    if (outSize == output.Count)
                    {
                        if (oldInputLength == input.ReadableBytes)
                        {
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }

                    // A message produced without consuming any input would make the loop decode
                    // the same bytes forever, so it is treated as a decoder error.
                    if (oldInputLength == input.ReadableBytes)
                    {
                        throw new DecoderException(GetType().Name + ".Decode() did not read anything but decoded a message.");
                    }

                    if (SingleDecode)
                    {
                        break;
                    }
                }
            }
            catch (DecoderException)
            {
                throw;
            }
            catch (Exception cause)
            {
                throw new DecoderException(cause);
            }
        }

        /// <summary>
        /// By default this runs Decode once more on any remaining bytes. Overrides can handle
        /// trailing partial data at end of stream.
        /// </summary>
        protected virtual void DecodeLast(IChannelHandlerContext context, IReadOnlyRentedBuffer<byte> input, IList<object> output)
        {
            if (input.IsReadable)
            {
                Decode(context, input, output);
            }
        }

        /// <summary>
        /// 수신 조각을 연속된 누적 버퍼에 복사합니다.
        /// </summary>
        private void Accumulate(IReadOnlyRentedBuffer<byte> data)
        {
            int inLength = data.ReadableBytes;
            if (inLength == 0)
            {
                return;
            }

            // The pending count falls back to 0L, so the sum is computed as long and cannot
            // overflow int before the comparison. Example: 16777000 pending plus 300 incoming
            // exceeds 16777216, which throws and discards everything pending.
            if ((_accumulation?.ReadableBytes ?? 0L) + inLength > MaxAccumulationBytes)
            {
                _accumulation?.Dispose();
                _accumulation = null;
                throw new DecoderException(new InvalidOperationException(
                    $"누적 버퍼가 상한({MaxAccumulationBytes}바이트)을 초과했습니다."));
            }

            if (_accumulation is null)
            {
                // The new buffer is sized to the larger of the incoming length and 256.
                _accumulation = RentedBuffer.Create(Math.Max(inLength, MinimumAccumulationCapacity), zero: true);
            }

            // Only bytes from the input's ReaderIndex onward are appended, at the accumulation's
            // current WriterIndex; the input buffer is not disposed here.
            _accumulation.Write(data.WrittenMemory[data.ReaderIndex..], _accumulation.WriterIndex);
        }

        /// <summary>
        /// Releases any pending accumulation when the handler is disposed.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            _accumulation?.Dispose();
            _accumulation = null;
            base.DisposeManagedResources();
        }
    }
}
