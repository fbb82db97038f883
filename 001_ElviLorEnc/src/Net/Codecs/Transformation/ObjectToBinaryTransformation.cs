namespace ElviLor.Enc.Net.Codecs.Transformation
{
    /// <summary> 객체를 바이트 버퍼로 변경 후 파일 로그 기록 처리 </summary>
    public class ObjectToBinaryTransformation : AbstractObjectToBinaryFileTransformation
    {
        #region #### 필드 ####

        /// <summary> 메시지를 인코딩할 Encoder 주입 </summary>
        private readonly IEncoder _encoder;

        #endregion
        #region #### 생성자 ####

        /// <summary> 변환에 사용할 인코더를 받는 생성자 </summary>
        public ObjectToBinaryTransformation(IEncoder encoder) => _encoder = encoder;

        #endregion
        #region #### 공개 메서드 ####

        /// <summary> 메시지 인코딩 </summary>
        protected override IReadOnlyRentedBuffer<byte> Encode(object message) =>
            _encoder.Encode(message, out var buffer) ? buffer : RentedBuffer.Empty;

        #endregion

    }
}
