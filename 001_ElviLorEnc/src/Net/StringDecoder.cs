/*
 * Decodes a rented byte buffer into one string with the given Encoding, or with code page 0, the
 * default encoding, when none is given.
 */
using System;
using System.Collections.Generic;
using System.Text;

using ElviLor.Enc.Net.Codecs;

namespace ElviLor.Enc.Net
{
    public class StringDecoder : MessageToMessageDecoder<IReadOnlyRentedBuffer<byte>>
    {
        readonly Encoding _encoding;

        public StringDecoder() : this(Encoding.GetEncoding(0))
        {
        }

        public StringDecoder(Encoding encoding) =>
            this._encoding = encoding ?? throw new ArgumentNullException(nameof(encoding));

        public override bool IsSharable => true;

        public override void Decode(IChannelHandlerContext context, IReadOnlyRentedBuffer<byte> input, IList<object> output)
        {
            string decoded = Decode(context, input);
            output?.Add(decoded);
        }

        protected string Decode(IChannelHandlerContext context, IReadOnlyRentedBuffer<byte> input)
        {
            if(input == null)
                return null;

            // Only the bytes from ReaderIndex to the end of the written data are decoded: with 10
            // bytes written and ReaderIndex 4, six bytes become the string.
            return this._encoding.GetString(input.WrittenSpan[input.ReaderIndex..]);
        }
    }
}
