/*
 * Encodes each outbound string into a rented byte buffer with the chosen Encoding, or with code
 * page 0 when none is given.
 */
using System;
using System.Collections.Generic;
using System.Text;

using ElviLor.Enc.Net.Codecs;

namespace ElviLor.Enc.Net
{
    public class StringEncoder : MessageToMessageEncoder<string>
    {
        readonly Encoding _encoding;

        public StringEncoder() : this(Encoding.GetEncoding(0))
        {
        }

        public StringEncoder(Encoding encoding) =>
            this._encoding = encoding ?? throw new ArgumentNullException(nameof(encoding));

        public override bool IsSharable => true;

        public override void Encode(IChannelHandlerContext context, string message, IList<object> output)
        {
            switch (message) {
                // An empty string adds no output, so the base encoder's check for at least one
                // message turns it into a faulted write with an EncoderException.
                case "": {
                    break;
                }

                default: {
                    output.Add(RentedBuffer.Create(this._encoding.GetBytes(message).AsMemory()));
                    break;
                }
            }
        }
    }
}
