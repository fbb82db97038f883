/*
 * Waits a fixed Delay before passing a reply to the actions registered for its type, and ends
 * quietly if the token cancels the wait or the send.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ElviLor.Enc.Net
{
    internal sealed class DeferredSender : ReplySenderBase
    {
        /// <summary> 지연 시간 지정 </summary>
        public required TimeSpan Delay { get; init; }

        /// <summary> 비동기적으로 데이터를 전송하는 메서드 </summary>
        public override async Task ReplyAsync<T>(ITransport transport, T data, CancellationToken token = default)
        {
            // This check runs before the wait, so a type with no registered actions returns at
            // once instead of after Delay.
            if (!TryGetReplyActions(typeof(T), out var replyActions)) { return; }

            try
            {
                await Task.Delay(Delay, token).ConfigureAwait(false);
                await OnReplyAsync(transport, data, replyActions).ConfigureAwait(false);
            }
            catch (OperationCanceledException) { }
        }
    }
}
