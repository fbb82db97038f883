using System;
using System.Collections.Generic;

namespace ElviLor.Enc.Net
{
    /// <summary>
    /// Records messages whose exact runtime type has a registered recorder, then forwards every
    /// message unchanged.
    /// </summary>
    public abstract class AbstractObjectToBinaryFileTransformation : ChannelHandlerAdapter
    {
        private readonly Dictionary<Type, BinaryRecorderSchema> _recorders = new Dictionary<Type, BinaryRecorderSchema>();

        /// <summary>
        /// Encodes the object to its binary form for the recorders.
        /// </summary>
        /// <param name="message">The object which will be encoded.</param>
        /// <returns>Returns binary formatted object.</returns>
        protected abstract IByteBuffer Encode(object message);

        public virtual bool AddRecorder(BinaryRecorderSchema schema)
        {
            // A schema without a target type is rejected and never initialized.
            if (schema.TargetType == null) {
                return false;
            }

            // An existing recorder for the same type is disposed before replacement, so only one
            // per type stays registered.
            if (_recorders.Remove(schema.TargetType, out var s)) {
                s.Dispose();
            }

            if (_recorders.TryAdd(schema.TargetType, schema)) {
                // Initialize runs only once the schema is registered.
                schema.Initialize();
                return true;
            }
            return false;
        }

        public virtual BinaryRecorderSchema GetRecorder(Type targetType) => _recorders.TryGetValue(targetType, out var schema) ? schema : null;
        
        public virtual bool RemoveRecorder(Type targetType)
        {
            if (_recorders.Remove(targetType, out var s)) {
                s.Dispose();
                return true;
            }

            return false;
        }

        public override async void ChannelRead(IChannelHandlerContext context, object message)
        {
            if (context == null || message == null) {
                return;
            }

            var type = message.GetType();
            // Lookup is by exact type, so subclasses of a registered type are not recorded.
            var recorder = GetRecorder(type);
            var encoded = recorder != null && recorder.IsRecording ? this.Encode(message) : null;
            // Forwarded before the record write, so messages keep their order whether or not they
            // are recorded.
            context.FireChannelRead(message);
            if (encoded == null) {
                return;
            }
            // A failed write is reported to the pipeline; the encoded buffer is released either way.
            try {
                await recorder.RecordAsync(encoded.AsMemory()).ConfigureAwait(false);
            } catch (Exception e) {
                context.FireExceptionCaught(e);
            } finally {
                encoded.Release();
            }
        }
    }
}
