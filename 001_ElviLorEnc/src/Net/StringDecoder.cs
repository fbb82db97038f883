using System;
using System.Collections.Generic;
using System.Text;

namespace ElviLor.Enc.Net
{
    public class StringDecoder : MessageToMessageDecoder<IByteBuffer>
    {
        readonly Encoding _encoding;

        /// <summary>
        /// Code page 0 selects the default encoding.
        /// </summary>
        public StringDecoder() : this(Encoding.GetEncoding(0))
        {
        }

        public StringDecoder(Encoding encoding) =>
            this._encoding = encoding ?? throw new ArgumentNullException(nameof(encoding));

        /// <summary>
        /// Holds only a read-only encoding, so one instance can serve several channels.
        /// </summary>
        public override bool IsSharable => true;

        public override void Decode(IChannelHandlerContext context, IByteBuffer input, List<object> output)
        {
            string decoded = Decode(context, input);
            output?.Add(decoded);
        }

        protected string Decode(IChannelHandlerContext context, IByteBuffer input)
        {
            // A null buffer yields null, which is still added to the output.
            if(input == null)
                return null;

            return input.ToString(this._encoding);
        }
    }
}
