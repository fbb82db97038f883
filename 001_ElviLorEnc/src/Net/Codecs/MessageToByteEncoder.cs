/*
 * Encodes outbound messages of type T into a newly allocated rented byte buffer through the
 * subclass's Encode and writes that buffer to the next handler. Other messages pass through
 * untouched. The original message is disposed after encoding if it is disposable. Failures come
 * back as a faulted task carrying an EncoderException instead of being thrown.
 */
using System;
using System.Threading.Tasks;


namespace ElviLor.Enc.Net.Codecs
{
    public abstract class MessageToByteEncoder<T> : ChannelHandlerAdapter<MessageToByteEncoder<T>>
    {
        public virtual bool AcceptOutboundMessage(object message)
            => message is T;

        public override Task WriteAsync(IChannelHandlerContext context, object message)
        {
            if (context == null)
            {
                return Task.CompletedTask;
            }

            IWritableRentedBuffer<byte> buffer = null;
            try
            {
                if (!AcceptOutboundMessage(message))
                {
                    // A message that is not accepted is forwarded as-is, before any buffer is
                    // allocated.
                    return context.WriteAsync(message);
                }

                buffer = AllocateBuffer(context);

                T castedMessage = (T) message;
                try
                {
                    Encode(context, castedMessage, buffer);
                }
                finally
                {
                    // The message is disposed even when Encode throws.
                    if (castedMessage is IDisposable disposable)
                    {
                        disposable.Dispose();
                    }
                }
                
                if (buffer.IsReadable)
                {
                    Task task = context.WriteAsync(buffer);
                    // Clearing the local hands the buffer to the next handler, so the outer
                    // finally does not dispose a buffer that was already written.
                    buffer = null;
                    return task;
                }
                var discardedBuffer = buffer;
                buffer = null;
                discardedBuffer.Dispose();

                // When encoding produced no bytes, the empty buffer is disposed and
                // RentedBuffer.Empty is written instead, so the returned task still comes from a
                // downstream write.
                return context.WriteAsync(RentedBuffer.Empty);
            }
            catch (Exceptions.CodecException exception)
            {
                // Codec exceptions are returned unchanged; any other exception is wrapped in
                // EncoderException.
                return TaskEx.FromException(exception);
            }
            catch (Exception exception)
            {
                return TaskEx.FromException(new Exceptions.EncoderException(exception));
            }
            finally
            {
                buffer?.Dispose();
            }
        }

        protected virtual IWritableRentedBuffer<byte> AllocateBuffer(IChannelHandlerContext context)
        {
            // Default 256-byte zeroed buffer; override this to size the buffer differently.
            return RentedBuffer.Create(256, zero: true);
        }

        public abstract void Encode(IChannelHandlerContext context, T message, IWritableRentedBuffer<byte> output);
    }
}
