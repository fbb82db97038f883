/*
 * Turns outbound messages of type T into one byte buffer: WriteAsync allocates it from the
 * context's allocator, lets the subclass's Encode fill it, releases the input message and passes
 * the buffer on, while other messages pass through unchanged. Encoding failures come back as a
 * faulted task holding an EncoderException instead of being thrown.
 */
using System;
using System.Threading.Tasks;
using DotNetty.Buffers;

namespace ElviLor.Enc.Net
{
    public abstract class MessageToByteEncoder<T> : ChannelHandlerAdapter
    {
        public abstract void Encode(IChannelHandlerContext context, T message, IByteBuffer output);

        public virtual bool AcceptOutboundMessage(object message) => message is T;

        public override Task WriteAsync(IChannelHandlerContext context, object message)
        {
            if (context == null) {
                return Task.CompletedTask;
            }

            // Tracks the buffer the finally block releases; it is reset to Unpooled.Empty once the
            // write takes it over, so only a buffer from a failed encode is released there.
            IByteBuffer buffer = Unpooled.Empty;
            try {
                Task task;
                if (this.AcceptOutboundMessage(message)) {
                    buffer = this.AllocateBuffer(context);
                    var cast = (T)message;
                    try {
                        this.Encode(context, cast, buffer);
                    } finally {
                        ReferenceCountUtil.Release(cast);
                    }
                    if (buffer.IsReadable()) {
                        task = context.WriteAsync(buffer);
                    } else {
                        // An empty result is still written, as an empty buffer, so the write
                        // completes downstream.
                        buffer.Release();
                        task = context.WriteAsync(Unpooled.Empty);
                    }
                    buffer = Unpooled.Empty; // we must not release it, handler is responsible
                } else {
                    return context.WriteAsync(message);
                }
                return task;
            } catch (EncoderException exception) {
                return TaskEx.FromException(exception);
            } catch (Exception exception) {
                return TaskEx.FromException(new EncoderException(exception));
            } finally {
                buffer.Release();
            }
        }

        protected virtual IByteBuffer AllocateBuffer(IChannelHandlerContext context)
        {
            if(context!=null)
                return context.Allocator.Buffer();

            return Unpooled.Empty;
        }
    }
}
