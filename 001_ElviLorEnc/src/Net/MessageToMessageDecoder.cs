/*
 * Decodes inbound messages of type T into zero or more objects through the subclass's Decode,
 * releases the input and fires each result to the next handler; other messages are forwarded
 * unchanged.
 */
using System;
using System.Collections.Generic;

namespace ElviLor.Enc.Net
{
    public abstract class MessageToMessageDecoder<T> : ChannelHandlerAdapter
    {
        public abstract void Decode(IChannelHandlerContext context, T message, List<object> output);

        public virtual bool AcceptInboundMessage(object msg) => msg is T;

        public override void ChannelRead(IChannelHandlerContext context, object message)
        {
            ThreadLocalObjectList output = ThreadLocalObjectList.NewInstance();
            try {
                if (this.AcceptInboundMessage(message)) {
                    var cast = (T)message;
                    try {
                        this.Decode(context, cast, output);
                    } finally {
                        ReferenceCountUtil.Release(cast);
                    }
                } else {
                    output.Add(message);
                }
            } catch (DecoderException) {
                throw;
            } catch (Exception exception) {
                throw new DecoderException(exception);
            } finally {
                // This runs in finally, so objects decoded before an exception are still forwarded
                // before the DecoderException propagates; the pooled list is returned afterwards.
                for (int count = output.Count, index = 0; index < count; index++) {
                    context?.FireChannelRead(output[index]);
                }

                output.Return();
            }
        }
    }
}
