using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ElviLor.Enc.Net
{
    public class BinaryRecorderSchema : IDisposable, IAsyncDisposable
    {
        private Type _targetType = typeof(object);
        private string _savePath = ".";
        /// <summary>
        /// The default name joins folder, type name and local time to the second.
        /// </summary>
        private Func<string, Type, string> _pathFormatter = (path, type) => Path.Combine(path, $"{type.Name}_{DateTime.Now:yyyy_MM_dd_HH_mm_ss}.bin");
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private FileStream stream;

        public bool IsRecording { get; set; } = false;
        public Type TargetType { get => _targetType; init => _targetType = value; }
        public string SavePath { get => _savePath; init => _savePath = value; }
        public Func<string, Type, string> PathFormatter { get => _pathFormatter; init => _pathFormatter = value; }

        public void Initialize()
        {
            if (!Directory.Exists(SavePath)) {
                Directory.CreateDirectory(SavePath);
            }
            // A fresh token source on each Initialize lets recording restart after Dispose
            // cancelled the previous one.
            _cts = new CancellationTokenSource();
            // A stream from an earlier Initialize is closed before the new file is opened.
            stream?.Dispose();
            string fileName = PathFormatter.Invoke(SavePath, TargetType);
            // CreateNew throws if the file exists, so with the default formatter two Initialize
            // calls within one second for the same type fail.
            stream = new FileStream(fileName, FileMode.CreateNew, FileAccess.Write, FileShare.Read, 4096, true);
        }
        public async Task RecordAsync(ReadOnlyMemory<byte> binary)
        {
            // Without a stream (before Initialize, or after it failed) there is nothing to write.
            if (stream is null) { return; }
            // Write, flush, cancel and disposed-stream errors fault the returned task.
            await stream.WriteAsync(binary, _cts.Token).ConfigureAwait(false);
            await stream.FlushAsync(_cts.Token).ConfigureAwait(false);
        }

        public ValueTask DisposeAsync()
        {
            // Cancelled as in Dispose, so pending writes stop before the stream closes.
            _cts.Cancel();
            return stream?.DisposeAsync() ?? ValueTask.CompletedTask;
        }
        public void Dispose()
        {
            // Cancelling first signals pending writes using the token before the stream closes.
            _cts.Cancel();
            stream?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
