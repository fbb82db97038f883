/*
 * Maps each outbound message of type T to one or more messages through the subclass's Encode,
 * writes them all to the next handler and returns the task of the last write. Other message types
 * are written through unchanged, and a null context or message gives a completed task with nothing
 * written. Failures, including an Encode that produces nothing, return a faulted task holding an
 * EncoderException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElviLor.Enc.Net
{
    public abstract class MessageToMessageEncoder<T> : ChannelHandlerAdapter
    {
        public abstract void Encode(IChannelHandlerContext context, T message, List<object> output);

        public virtual bool AcceptOutboundMessage(object msg) => msg is T;

        public override Task WriteAsync(IChannelHandlerContext ctx, object msg)
        {
            Task task = Task.CompletedTask;
            if (ctx is null || msg is null) {
                return task;
            }

            ThreadLocalObjectList output = null;

            try {
                if (this.AcceptOutboundMessage(msg)) {
                    output = ThreadLocalObjectList.NewInstance();
                    var cast = (T)msg;
                    try {
                        this.Encode(ctx, cast, output);
                    } finally {
                        ReferenceCountUtil.Release(cast);
                    }

                    // The list is returned and set to null before throwing, so the finally block
                    // writes nothing for this message.
                    if (output.Count == 0) {
                        output.Return();
                        output = null;
                        throw new EncoderException($"{this.GetType().Name} must produce at least one message.");
                    }
                } else {
                    return ctx.WriteAsync(msg) ?? Task.CompletedTask;
                }
            } catch (EncoderException exception) {
                return TaskEx.FromException(exception);
            } catch (Exception exception) {
                return TaskEx.FromException(new EncoderException(exception));
            } finally {
                if (output is object) {
                    // sendIndex is the last index: with three outputs it is 2, so items 0 and 1
                    // are written without tracking and only the third write's task is returned.
                    var sendIndex = output.Count - 1;
                    if (sendIndex == 0) {
                        task = ctx.WriteAsync(output[0]);
                    } else if (sendIndex > 0) {
                        for (var i = 0; i < sendIndex; i++) ctx.WriteAsync(output[i]);
                        task = ctx.WriteAsync(output[sendIndex]);
                    } else {
                        task = Task.CompletedTask;
                    }

                    output.Return();
                } else {
                    task = Task.CompletedTask;
                }
            }

            return task;
        }
    }
}
