using System;

namespace ElviLor.Enc.Net.Codecs.Exceptions
{
    /// <summary> 인코딩(직렬화/변환) 과정 중 지원하지 않는 타입 입력, 버퍼 공간 부족 등으로 인해 부호화 작업에 실패했을 때 발생합니다. </summary>
    public class EncoderException : CodecException
    {
        /// <inheritdoc/>
        public EncoderException() : base() { }

        /// <inheritdoc/>
        public EncoderException(string? message) : base(message) { }

        /// <inheritdoc/>
        /// <remarks>원인(Exception)만 지정하는 오버로딩 처리</remarks>
        public EncoderException(Exception? innerException) : base(null, innerException) { }

        /// <inheritdoc/>
        public EncoderException(string? message, Exception? innerException) : base(message, innerException) { }
    }
}
