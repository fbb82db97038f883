/*
 * Recording handler whose Encode delegates to the injected IEncoder, returning Unpooled.Empty for
 * a null message or when the encoder reports failure.
 */
using DotNetty.Buffers;

namespace ElviLor.Enc.Net
{
    public class ObjectToBinaryTransformation : AbstractObjectToBinaryFileTransformation
    {
        readonly IEncoder _encoder;

        public ObjectToBinaryTransformation(IEncoder encoder)
        {
                
            _encoder = encoder;
        }

        protected override IByteBuffer Encode(object message)
        {
            if (message == null)
                return Unpooled.Empty;

            if (!_encoder.Encode(message, out var buffer))
                return Unpooled.Empty;

            return buffer;
        }
    }
}
