using System;

namespace ElviLor.Enc.Net.Codecs.Exceptions
{
    /// <summary> 디코딩(역직렬화/역변환) 중 잘못된 데이터 입력, 버퍼 부족 등으로 인해 디코딩 작업에 실패했을 때 발생합니다. </summary>
    public class DecoderException : CodecException
    {
        /// <inheritdoc/>
        public DecoderException() : base() { }

        /// <inheritdoc/>
        public DecoderException(string? message) : base(message) { }

        /// <inheritdoc/>
        /// <remarks>원인(Exception)만 지정하는 오버로딩 처리</remarks>
        public DecoderException(Exception? cause) : base(null, cause) { }

        /// <inheritdoc/>
        public DecoderException(string? message, Exception? cause) : base(message, cause) { }
    }
}
