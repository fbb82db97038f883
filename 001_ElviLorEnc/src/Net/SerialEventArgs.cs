/*
 * Carries the state of one serial read or write: the buffer, the byte count, any exception, a
 * caller token, and a one-shot TaskCompletionSource that lets a sender await the operation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ElviLor.Enc.Net
{
    public class SerialEventArgs : EventArgs, IEventArg, IDisposable
    {
        private TaskCompletionSource<bool>? _tcs = null;
        public int BytesTransferred { get; private set; }
        public Exception? Exception { get; private set; }
        public object? UserToken { get; set; }
        public Memory<byte> Memory { get; internal set; }

        public TaskCompletionSource<bool> InitializeTaskCompletionSource() {
            // RunContinuationsAsynchronously keeps awaiting code from running inline on the thread
            // that calls Complete.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // CompareExchange installs the new source only when none is pending, so two callers
            // cannot both get one; the second throws until Complete or Reset clears the field.
            if (Interlocked.CompareExchange(ref _tcs, tcs, null) != null)
            {
                throw new InvalidOperationException("TaskCompletionSource가 이미 초기화되었습니다.");
            }
            return tcs;
        }

        public void SetBytesTransferred(int bytes)
        {
            BytesTransferred = bytes;
        }

        public void SetException(Exception? exception)
        {
            Exception = exception;
        }

        public void SetBuffer(Memory<byte> memory)
        {
            Memory = memory;
        }

        public void Complete()
        {
            // Exchange takes the source and clears it in one step, so a repeated Complete does
            // nothing.
            var tcs = Interlocked.Exchange(ref _tcs, null);
            if (tcs != null)
            {
                if (Exception != null)
                {
                    tcs.TrySetException(Exception);
                }
                else
                {
                    tcs.TrySetResult(true);
                }
            }
        }
        public void Reset()
        {
            _tcs = null;
            UserToken = null;
            BytesTransferred = 0;
            Exception = null;
            SetBuffer(Memory<byte>.Empty);
        }
        public void Validate()
        {
            if (Exception != null)
            {
                throw Exception;
            }
        }
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
