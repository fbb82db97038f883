using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace ElviLor.Enc.Net.Codecs
{
    /// <summary> 주소 정보를 추출하는 공유 유틸리티 </summary>
    internal static class UdpWriteHandlerUtility
    {
        #region #### 필드 ####
        /// <summary>
        /// One accessor per concrete transport type and property name, compiled once; a null result
        /// is cached as well, so missing properties are not looked up again.
        /// </summary>
        private static readonly ConcurrentDictionary<(Type Type, string PropertyName), Func<ITransport, EndPoint?>> AccessorCache = [];
        #endregion

        #region #### 공개 메서드 ####
        /// <summary> 전송 객체의 원격 주소 속성 반환 </summary>
        /// <remarks> 연결하고 있는 대상의 네트워크 주소를 반환합니다. </remarks>
        internal static EndPoint? ResolveRemoteAddress(ITransport transport) => Resolve(transport, "RemoteAddress");

        /// <summary> 전송 객체의 로컬 주소 속성 반환 </summary>
        /// <remarks> 연결된 대상의 자신의 로컬 네트워크 주소를 반환합니다. 
        /// UDP 전송 객체가 O/S 에 연결된 상태라면 해당 값은 O/S 에 할당된 네트워크 주소가되며, 그렇지 않은 경우에는 초기에 설정된 네트워크 주소가 됩니다. </remarks>
        internal static EndPoint? ResolveLocalAddress(ITransport transport) => Resolve(transport, "LocalAddress");

        /// <summary> 트래스포트(ITrasport) 객체로부터 상세 EndPoint 얻기 </summary>
        private static EndPoint? Resolve(ITransport? transport, string propertyName)
        {
            // A null transport gives a null endpoint, which then reaches the packet as a missing
            // address.
            if (transport is null) { return null; }

            // The key uses the runtime type, so each transport implementation gets its own
            // compiled accessor.
            var key = ( transport.GetType(), propertyName );
            var accessor = AccessorCache.GetOrAdd(key, static k => {

                // 공개 인스턴스 속성 조회
                var propInfo = k.Type.GetProperty(k.PropertyName, BindingFlags.Instance | BindingFlags.Public);
                // A missing, write-only or value-type property yields a null accessor, and every
                // later Resolve for that pair returns null.
                if (propInfo?.GetMethod is null || propInfo.PropertyType.IsValueType) { return null; }

                // 입력 매개
                var param = Expression.Parameter(typeof(ITransport), "t");

                // 실제 타입으로 캐스팅 후 속성 접근
                var body = Expression.Property(Expression.Convert(param, k.Type), propInfo);

                // EndPoint 로 안전 변환하여 반환
                var safeBody = Expression.TypeAs(body, typeof(EndPoint));
                // TypeAs returns null instead of throwing when the property holds something other
                // than an EndPoint.
                var lambda = Expression.Lambda<Func<ITransport, EndPoint>>(safeBody, param);
                return lambda.Compile();    // 컴파일하여 반환
            });

            // A null accessor means the property could not be used, so the address resolves to
            // null.
            return accessor?.Invoke(transport);
        }
        #endregion
    }

    /// <summary> UDP 주소 정보를 이용하여 데이터 전송 (Native 모드 출력) <br/>
    /// 페이로드(Payload) 타입: IReadOnlyRentedBuffer(byte) 
    /// </summary>
    public class UdpWriteHandler : ChannelHandlerAdapter<UdpWriteHandler>
    {
        #region #### 공개 메서드 ####

        #region [채널 상태 전이 및 명령 제어]

        /// <summary> 비동기 쓰기 요청을 수행하는 인터페이스를 제공합니다. </summary>
        /// <param name="context">채널 핸들러 컨텍스트</param>
        /// <param name="message">쓰기 요청 메시지</param>
        public override Task WriteAsync(IChannelHandlerContext context, object message) =>
            message is IReadOnlyRentedBuffer<byte> buffer
                ? context?.WriteAsync(new UdpPacket(buffer, UdpWriteHandlerUtility.ResolveRemoteAddress(context.Transport))) ?? Task.CompletedTask
                : base.WriteAsync(context, message);

        /// <summary> 기록 요청 비동기 처리 인터페이스를 제공합니다. 그리고, 기록 데이터를 삭제(Flush)합니다. </summary>
        /// <param name="context">채널 핸들러 컨텍스트</param>
        /// <param name="message">쓰기 요청 메시지</param>
        public override Task WriteAndFlushAsync(IChannelHandlerContext context, object message) =>
            message is IReadOnlyRentedBuffer<byte> buffer
                ? context?.WriteAndFlushAsync(new UdpPacket(buffer, UdpWriteHandlerUtility.ResolveRemoteAddress(context.Transport))) ?? Task.CompletedTask
                : base.WriteAndFlushAsync(context, message);

        #endregion
        #endregion
    }

    /// <summary> UDP 주소 정보를 이용하여 데이터 전송 (Typed 모드 출력) <br/>
    /// 페이로드(Payload) 타입: 제네릭 (T) 
    /// </summary>
    public class UdpWriteHandler<T> : ChannelHandlerAdapter<UdpWriteHandler<T>>
    {
        #region #### 공개 메서드 ####

        #region [채널 상태 전이 및 명령 제어]

        /// <summary> 비동기 쓰기 요청을 수행하는 인터페이스를 제공합니다. </summary>
        /// <param name="context">채널 핸들러 컨텍스트</param>
        /// <param name="message">쓰기 요청 메시지</param>
        public override Task WriteAsync(IChannelHandlerContext context, object message) =>
            message is T payload
                ? context?.WriteAsync(new UdpPacket<T>(payload, UdpWriteHandlerUtility.ResolveRemoteAddress(context.Transport))) ?? Task.CompletedTask
                : base.WriteAsync(context, message);

        /// <summary> 기록 요청 비동기 처리 인터페이스를 제공합니다. 그리고, 기록 데이터를 삭제(Flush)합니다. </summary>
        /// <param name="context">채널 핸들러 컨텍스트</param>
        /// <param name="message">쓰기 요청 메시지</param>
        public override Task WriteAndFlushAsync(IChannelHandlerContext context, object message) =>
            message is T payload
                ? context?.WriteAndFlushAsync(new UdpPacket<T>(payload, UdpWriteHandlerUtility.ResolveRemoteAddress(context.Transport))) ?? Task.CompletedTask
                : base.WriteAndFlushAsync(context, message);

        #endregion
        #endregion
    }
}
