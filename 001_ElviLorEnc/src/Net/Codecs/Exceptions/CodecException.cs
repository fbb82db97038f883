using System;

namespace ElviLor.Enc.Net.Codecs.Exceptions
{
    /// <inheritdoc/>
    public class CodecException : Exception
    {
        /// <inheritdoc/>
        public CodecException() : base() { }

        /// <inheritdoc/>
        public CodecException(string? message) : base(message) { }

        /// <inheritdoc/>
        public CodecException(Exception? innerException) : base(null, innerException) { }

        /// <inheritdoc/>
        public CodecException(string? message, Exception? innerException) : base(message, innerException) { }
    }
}
