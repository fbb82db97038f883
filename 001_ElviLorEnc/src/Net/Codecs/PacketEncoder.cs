/*
 * Turns outbound objects into bytes. Rented buffers are copied from their reader index, byte
 * arrays are wrapped, and everything else goes through the injected IEncoder, whose result is
 * written into the output and then disposed.
 */
using System;
using System.Buffers;

namespace ElviLor.Enc.Net.Codecs
{
    public class PacketEncoder : MessageToByteEncoder<object>, IPacketEncoder
    {
        public PacketEncoder(IEncoder encoder)
        {
            Encoder = encoder;
        }

        public IEncoder Encoder { get; protected set; }

        public override void Encode(IChannelHandlerContext context, object message, IWritableRentedBuffer<byte> output)
        {
            // 직접 IRentedBuffer 메시지는 Encoder 왕복 없이 그대로 바이트화합니다.
            if (message is IReadOnlyRentedBuffer<byte> readonlyRentedBuffer)
            {
                // Bytes are written at offset 0 of the output buffer that MessageToByteEncoder
                // allocates for this message.
                output.Write(readonlyRentedBuffer.WrittenMemory[readonlyRentedBuffer.ReaderIndex..], 0);
                return;
            }
            if (Encode(message, out var buffer))
            {
                try
                {
                    output.Write(buffer.WrittenMemory, 0);
                }
                finally
                {
                    buffer.Dispose();
                }
            }
        }

        /// <summary>
        /// Returning false leaves the output empty, and MessageToByteEncoder then writes
        /// RentedBuffer.Empty.
        /// </summary>
        public virtual bool Encode(object message, out IReadOnlyRentedBuffer<byte> buffer)
        {
            if (message is byte[] bytes)
            {
                buffer = RentedBuffer.Create(bytes.AsMemory());
                return true;
            }
            return Encoder.Encode(message, out buffer);
        }
    }
}
