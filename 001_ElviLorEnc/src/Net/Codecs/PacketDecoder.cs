/*
 * Splits the accumulated byte stream into frames with an IPacketParser. While a full header is
 * present it parses it and waits if the declared frame length has not fully arrived. Otherwise it
 * copies the frame into its own buffer, advances the input past it, and lets the parser build the
 * message. Frames the parser rejects are dropped.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;

namespace ElviLor.Enc.Net.Codecs
{
    public class PacketDecoder : ByteToMessageDecoder
    {
        private readonly IPacketParser _packetParser;
        
        public PacketDecoder(IPacketParser packetParser)
        {
            ArgumentNullException.ThrowIfNull(packetParser, nameof(packetParser));

            _packetParser = packetParser;
        }

        /// <summary>
        /// All complete frames in the input are handled in one call; the loop exits only by
        /// returning.
        /// </summary>
        public override void Decode(IChannelHandlerContext context, IReadOnlyRentedBuffer<byte> input, IList<object> output)
        {
            if (input.ReadableBytes == 0)
            {
                return;
            }

            while (true)
            {
                if (!_packetParser.ValidatePacketHeaderLength(input))
                {
                    return;
                }

                // NamespaceId(0-based) + MessageTypeId; Length = Total(HeaderSize + DataSize) of the packet type
                PacketHeaderInfo headerInfo = _packetParser.OnParseHeader(input, input.ReaderIndex);
                // A declared length shorter than the header is treated as corrupt, so every
                // remaining readable byte is discarded.
                if (headerInfo.Length < _packetParser.MinimumFrameLength)
                {
                    // 선언된 프레임 길이가 최소 프레임 길이보다 짧습니다(악성/깨짐).
                    // 남은 바이트를 모두 폐기합니다.
                    input.SetReaderIndex(input.WriterIndex);
                    return;
                }

                // Example: a Length of 20 with 12 bytes readable returns with the reader index
                // unchanged, so the next call re-reads the same header.
                if (input.ReadableBytes < headerInfo.Length)
                {
                    // 전체 프레임(패킷+헤더)이 도착할 때까지 대기
                    return;
                }

                // 프레임 구간을 별도 버퍼로 복사합니다.
                IReadOnlyRentedBuffer<byte> messageBuffer = RentedBuffer.Create(input[new Range(input.ReaderIndex, input.ReaderIndex + (int)headerInfo.Length)]);

                // 복사한 프레임 길이만큼 소비합니다.
                input.SetReaderIndex(input.ReaderIndex + (int)headerInfo.Length);

                try
                {
                    // Only a successful parse adds to output; a failed parse adds nothing and the
                    // loop moves on to the next frame.
                    if (_packetParser.OnParsePacket(messageBuffer, headerInfo, out object buildInstance))
                    {
                        output.Add(buildInstance);
                    }
                }
                finally
                {
                    // messageBuffer is disposed whether parsing succeeds, fails or throws.
                    messageBuffer.Dispose();
                }
            }
        }
    }
}
