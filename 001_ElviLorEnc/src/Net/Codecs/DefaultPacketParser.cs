/*
 * Reads a four-byte header of two little-endian 16-bit ids and looks up the id pair in the
 * supplied table to get a CLR type. It then deserializes the frame into that type with the
 * injected IDecoder. A pair missing from the table yields header info with a null type, so the
 * frame is dropped instead of decoded.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;

using ElviLor.Enc.Net;

namespace ElviLor.Enc.Net.Codecs
{
    /// <summary>
    /// Converter에 독립적인 기본 파서. 공용 NamespaceId/MessageTypeId(long) 키 테이블로 역직렬화합니다.
    /// </summary>
    public class DefaultPacketParser : IPacketParser
    {
        public const int HeaderLength = 4;

        /// <summary>A frame is at least its header.</summary>
        public int MinimumFrameLength => HeaderLength;

        private readonly IDecoder _decoder;
        private readonly IDictionary<(long NamespaceId, long MessageTypeId), Type> _typeTables;

        public DefaultPacketParser(IDecoder decoder, IDictionary<(long NamespaceId, long MessageTypeId), Type> typeTables)
        {
            ArgumentNullException.ThrowIfNull(decoder, nameof(decoder));
            ArgumentNullException.ThrowIfNull(typeTables, nameof(typeTables));

            _decoder = decoder;
            _typeTables = typeTables;
        }

        /// <summary>NamespaceId(0-based) + MessageTypeId(0-based). Unknown id → null Type(dispose-and-drop).</summary>
        public PacketHeaderInfo OnParseHeader(IReadOnlyRentedBuffer<byte> buffer, int offset)
        {
            // Each id is read as Int16 and widened to long for the table key. For example, bytes
            // 01 00 02 00 give namespace 1 and message type 2.
            var namespaceId = BinaryPrimitives.ReadInt16LittleEndian(buffer.WrittenSpan.Slice(offset, 2));
            var messageTypeId = BinaryPrimitives.ReadInt16LittleEndian(buffer.WrittenSpan.Slice(offset + 2, 2));

            // A missing pair is not an error here; the null Type makes OnParsePacket return false.
            if (!_typeTables.TryGetValue((namespaceId, messageTypeId), out var type))
            {
                return new(null, namespaceId, messageTypeId);
            }

            return new(type, namespaceId, messageTypeId);
        }

        public bool ValidatePacketHeaderLength(IReadOnlyRentedBuffer<byte> buffer)
        {
            return buffer.ReadableBytes >= HeaderLength;
        }

        /// <summary>
        /// This method takes ownership of buffer and disposes it on every path, including an
        /// unknown type and an exception from the decoder.
        /// </summary>
        public bool OnParsePacket(IReadOnlyRentedBuffer<byte> buffer, PacketHeaderInfo headerInfo, out object instance)
        {
            try
            {
                if (headerInfo.Type == null)
                {
                    instance = null;
                    return false;
                }
                return _decoder.Decode(buffer.ReadOnlySequence, headerInfo.Type, out instance);
            }
            finally
            {
                buffer.Dispose();
            }
        }
    }
}
