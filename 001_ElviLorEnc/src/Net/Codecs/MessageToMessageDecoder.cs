/*
 * Converts each inbound message of type T into zero or more messages through the subclass's Decode
 * and fires each result onward. Messages that are not accepted are forwarded unchanged. The input
 * is disposed after decoding if it is disposable. Results gathered before a failure are still
 * fired from the finally block.
 */
using System;
using System.Collections.Generic;

namespace ElviLor.Enc.Net.Codecs;

public abstract class MessageToMessageDecoder<T>
    : ChannelHandlerAdapter<MessageToMessageDecoder<T>>
{
    public virtual bool AcceptInboundMessage(object msg) => msg is T;

    public abstract void Decode(IChannelHandlerContext context, T message, IList<object> output);

    public override void ChannelRead(IChannelHandlerContext context, object message)
    {
        List<object> output = new List<object>();
        try
        {
            if (AcceptInboundMessage(message))
            {
                var msg = (T)message;
                try
                {
                    Decode(context, msg, output);
                }
                finally
                {
                    // The input is disposed even when Decode throws, so a disposable input placed
                    // in output would reach the next handler already disposed.
                    if (msg is IDisposable disposable)
                    {
                        disposable.Dispose();
                    }
                }
            }
            else
            {
                output.Add(message);
            }
        }
        catch (Exceptions.DecoderException)
        {
            throw;
        }
        catch (Exception cause)
        {
            throw new Exceptions.DecoderException(cause);
        }
        finally
        {
            foreach (object item in output)
            {
                context?.FireChannelRead(item);
            }
        }
    }
}
