using ElviLor.Enc.Net.Codecs.Exceptions;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Threading.Tasks;

namespace ElviLor.Enc.Net.Codecs
{
    /// <summary>
    /// UDP 패킷 인코더
    /// </summary>
    /// <typeparam name="T">인코딩 타입</typeparam>
    /// <remarks> UDP 패킷 인코더를 초기화 합니다. </remarks>
    /// <param name="encoder">인코더</param>
    public class UdpPacketEncoder<T>(MessageToByteEncoder<T> encoder) : MessageToMessageEncoder<T>
    {
        #region #### 필드 ####

        /// <summary>
        /// Checked once at construction because every lifecycle call below is forwarded to this
        /// inner encoder.
        /// </summary>
        private readonly MessageToByteEncoder<T> _encoder = encoder ?? throw new ArgumentNullException(nameof(encoder));

        #endregion
        #region #### 공개 메서드 ####

        /// <summary>
        /// 해당 처리기가 처리할 수 있는 메시지의 경우 true, 그렇지 않는 경우 false 를 반환합니다. </summary>
        /// <returns>true 
        /// 수신자가 할당되지 않은 경우 false 반환 </returns>
        public override bool AcceptOutboundMessage(object msg) =>
            msg switch
            {
                // 1. 직접 (Raw INT, POCO 등): 여기까지 왔다면 Write 핸들러에서 이미 승인(Handshake)을 받은 유효한 데이터
                //    이제 UDP 패킷으로 포장(Wrap)해야 하므로 true 반환
                T => true,
                // 2. 이미 Envelope인 경우: (IAddressedEnvelope<T>) 이미 포장된 상태라면 검증을 강화
                IAddressedEnvelope<T> env => 
                    _encoder.AcceptOutboundMessage(env.Content) // 안에 든 내용물(Content)이 인코더가 처리 가능한가?
                    && env.Recipient is not null, // 목적지(수신자) 주소가 있는가? 송신자는 없어도 된다.
                // 3. 그 외의 경우: 거절
                _ => false
            };

        /// <summary> 비동기 쓰기 요청 처리 </summary>
        public override Task WriteAsync(IChannelHandlerContext context, object message)
        {
            // [Zero-Copy Delegation]
            // 이미 Envelope인 경우, 부모(MessageToMessageEncoder)의 Pooling 로직(4-Arg)을 타지 않고
            // 즉시 Rented Buffer로 변환하여 전송.
            if (message is IAddressedEnvelope<T> env && message is not T)
            {
                // Without a context the envelope is disposed and nothing is written; the caller
                // gets a completed task, not an error.
                if (context is null)
                {
                    (message as IDisposable)?.Dispose();
                    return Task.CompletedTask;
                }

                // Only envelopes take this path; a message that is also a T goes to the base class
                // and so to Encode with the local and remote addresses.
                var buffer = RentedBuffer.Create<byte>();
                try
                {
                    // The envelope is disposed whether encoding succeeds or throws, so it must not
                    // be reused by the caller after this write.
                    try
                    {
                        // 메시지를 Rented Buffer에 인코딩 (Zero-Copy 준비)
                        _encoder.Encode(context, env.Content, buffer);
                    }
                    finally { (message as IDisposable)?.Dispose(); }

                    // UDP 패킷으로 직접 포장하여 전송 (Zero-Copy 전송)
                    return context.WriteAsync(new UdpPacket(buffer.AsReadOnly(), env.Sender, env.Recipient));
                }
                catch (Exception e)    // <- 인코딩 과정에서 발생한 예외도 Task로 반환하여 일관성 유지
                {
                    // Encoding failures come back as a faulted task wrapped in EncoderException
                    // rather than being thrown, so callers see every failure the same way.
                    return Task.FromException(new EncoderException(e));
                }
                finally
                {
                    // The rented buffer is disposed on every path, including after a failed
                    // encode.
                    buffer.Dispose();
                }
            }

            // 그 외의 모든 경우(Raw 메시지 등) -> 부모에게 포장(UDP Wrapping)을 위임
            // 부모가 Encode(4-Arg)를 호출하고, 거기서 우리가 만든 Pool을 타게 됨.
            return base.WriteAsync(context, message);
        }

        #region [채널 상태 전이 및 명령 제어]
        /// <summary> 네이티브 버퍼를 사용한 데이터 인코딩 </summary>
        public override void Encode(IChannelHandlerContext context, T message, IList<object> output)
        {
            // With no transport there are no addresses to resolve, so the message produces no
            // output and nothing is sent.
            if (context?.Transport is null) { return; }

            // RentedBuffer 대여
            var buffer = RentedBuffer.Create<byte>();

            // Both addresses may come back null when the transport has no usable LocalAddress or
            // RemoteAddress property.
            try
            {
                // 메시지 인코딩
                _encoder.Encode(context, message, buffer);
                // UDP 패킷 생성 및 전송
                output.Add(new UdpPacket(buffer.AsReadOnly(), UdpWriteHandlerUtility.ResolveLocalAddress(context.Transport), UdpWriteHandlerUtility.ResolveRemoteAddress(context.Transport))); 
            }
            finally { buffer.Dispose(); }
        }

        /// <summary> 지정한 로컬 네트워크 주소에 바인딩을 요청합니다. </summary>
        public override Task BindAsync(IChannelHandlerContext context, EndPoint localAddress) => _encoder.BindAsync(context, localAddress);

        /// <summary> 지정한 원격 네트워크 주소에 로컬 네트워크 주소와 함께 연결을 요청합니다. </summary>
        public override Task ConnectAsync(IChannelHandlerContext context, EndPoint remoteAddress, EndPoint localAddress) => _encoder.ConnectAsync(context, remoteAddress, localAddress);

        /// <summary> 연결하고 있는 대상과의 연결을 끊도록 요청합니다. </summary>
        public override Task DisconnectAsync(IChannelHandlerContext context) => _encoder.DisconnectAsync(context);

        /// <summary> 할당된 이벤트 루프 스레드에서 전송되는 통신을 처리하는  Transport  전송 객체 및  파이프라인 Pipeline 파이프라인 객체를 닫도록 요청합니다. </summary>
        public override Task CloseAsync(IChannelHandlerContext context) => _encoder.CloseAsync(context);

        /// <summary> 현재 할당된 이벤트 루프 스레드에서 등록을 취소하도록 요청합니다. </summary>
        public override Task DeregisterAsync(IChannelHandlerContext context) => _encoder.DeregisterAsync(context);

        /// <summary> 데이터 읽기를 요청합니다. </summary>
        public override void Read(IChannelHandlerContext context) => _encoder.Read(context);

        /// <summary> 데이터 전송을 요청합니다. </summary>
        public override void Flush(IChannelHandlerContext context) => _encoder.Flush(context);

        /// <summary> 채널 핸들러가 파이프라인에 추가될 때 호출됩니다. </summary>
        public override void HandlerAdded(IChannelHandlerContext context) => _encoder.HandlerAdded(context);

        /// <summary> 채널 핸들러가 파이프라인에서 제거될 때 호출됩니다. </summary>
        public override void HandlerRemoved(IChannelHandlerContext context) => _encoder.HandlerRemoved(context);

        /// <summary>  EventArgs 발생합니다. 대상 객체 및 처리할 이벤트 데이터가 포함됩니다. </summary>
        /// <param name="context">컨택스트</param>
        /// <param name="exception">EventArgs 인수(Exception) </param>
        public override void ExceptionCaught(IChannelHandlerContext context, Exception exception) => _encoder.ExceptionCaught(context, exception);
        #endregion

        #region [자원 해제부]

        protected override void DisposeManagedResources()
        {
            // This handler owns the inner encoder, so one inner instance must not be shared by two
            // of these encoders.
            _encoder.Dispose();
            base.DisposeManagedResources();
        }
        #endregion
        #endregion
    }
}
