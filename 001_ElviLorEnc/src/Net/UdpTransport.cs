/*
 * Provides a UDP transport over one datagram socket that is started in one of two ways: Connect
 * binds to the any-address and fixes a default peer, while JoinMulticast matches the socket family
 * to the group, binds to the group port and adds membership. Either path claims Open first, and
 * the overridden Bind0 then adds Active. WriteTo drops messages while the transport is not Active.
 * Outgoing datagrams use the destination in their RemoteSequencedBufferContext or fall back to
 * RemoteAddress. Each completed receive is wrapped with its sender's endpoint and pushed to
 * ReceiveChannel, and the read is rearmed while ReadPending and AutoRead hold.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace ElviLor.Enc.Net
{
    /// <summary>
    /// 바인딩하지 않으면 수신이 되지 않는다. Bind를 해야 Read 로 수신이 가능하다.
    /// </summary>
    public class UdpTransport : SocketTransport<UdpTransport>, IConnectable, IBindable, IMulticastable, IAddressableTransport
    {
        /// <summary>
        /// Any-address of the socket's current family with port 0; serves both as the bind address
        /// in Connect and as the placeholder sender passed to ReceiveFromAsync, so it is recomputed
        /// whenever the socket is recreated for another family.
        /// </summary>
        private volatile IPEndPoint _anyRemoteEndPoint;
        /// <summary>
        /// Set only by a successful multicast join and cleared by Connect, DoFinishConnect and
        /// FinishDisconnect; LeaveMulticast returns early unless it is set.
        /// </summary>
        private volatile bool _isMulticast = false;

        public override ChannelType TransportChannelType => ChannelType.Udp;

        /// <summary>
        /// IPv6 gets IPv6Any and every other family gets the IPv4 Any address; port 0 lets the OS
        /// choose the port when bound.
        /// </summary>
        private static IPEndPoint CreateAnyEndPoint(AddressFamily family)
        {
            return new IPEndPoint(
                family == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any,
                0);
        }

        /// <summary>
        /// Swaps in a fresh UDP socket of the requested family, which works only before binding; if
        /// the family already matches, nothing changes, and if the socket is bound with another
        /// family, it throws.
        /// </summary>
        private void EnsureSocketAddressFamily(AddressFamily family)
        {
            if (Socket.AddressFamily == family)
                return;

            if (Socket.IsBound)
                throw new InvalidOperationException(
                    $"이미 바인딩된 소켓의 패밀리({Socket.AddressFamily})를 그룹 패밀리({family})로 변경할 수 없습니다.");

            // 바인드 전이므로 패밀리만 맞춰 소켓을 재생성한다.
            var old = Socket;

            // The new socket is assigned before the old one is disposed, so Socket never refers to
            // a disposed instance in between.
            Socket = new Socket(family, SocketType.Dgram, ProtocolType.Udp);
            old.Dispose();   // 이전 소켓이 잡고 있던 자원 정리

            _anyRemoteEndPoint = CreateAnyEndPoint(family);   // 바뀐 패밀리에 맞춰 anyEndpoint 재계산
        }

        public UdpTransport() : this(new Socket(SocketType.Dgram, ProtocolType.Udp))
        {
        }

        public UdpTransport(AddressFamily addressFamily) : this(new Socket(addressFamily, SocketType.Dgram, ProtocolType.Udp))
        {
        }

        public UdpTransport(Socket socket) : base(socket)
        {
            _anyRemoteEndPoint = CreateAnyEndPoint(socket.AddressFamily);

        }

        private static bool IsMulticastAddress(IPAddress address)
        {
            if (address.AddressFamily == AddressFamily.InterNetwork)
            {
                var bytes = address.GetAddressBytes();
                return bytes[0] >= 224 && bytes[0] <= 239;
            }

            return address.IsIPv6Multicast;
        }


        /// <summary>
        /// Returns the adapter's OS interface index for the family, or -1 when the adapter does not
        /// support that family.
        /// </summary>
        private static int GetNetworkInterfaceIndex(NetworkInterface networkInterface, AddressFamily family)
        {
            if (family == AddressFamily.InterNetworkV6)
                return networkInterface.Supports(NetworkInterfaceComponent.IPv6) ? networkInterface.GetIPProperties().GetIPv6Properties().Index : -1;
            return networkInterface.Supports(NetworkInterfaceComponent.IPv4) ? networkInterface.GetIPProperties().GetIPv4Properties().Index : -1;
        }

        /// <summary>
        /// A null adapter, or one without the socket's family, leaves InterfaceIndex unset so the
        /// OS picks one. The source address is applied only on IPv4 and only without an adapter,
        /// because setting it clears InterfaceIndex.
        /// </summary>
        private object CreateMulticastOption(
            IPAddress multicastAddress,
            NetworkInterface networkInterface,
            IPAddress source)
        {
            // -1 means no usable adapter; any index the adapter reports, including 0, is applied.
            int ifIndex = -1;
            if (networkInterface != null)
            {
                int idx = GetNetworkInterfaceIndex(networkInterface, Socket.AddressFamily);
                if (idx >= 0)
                    ifIndex = idx;
            }

            // DoJoinMulticast never passes a null source, so an IPv4 join without a usable adapter
            // always sets LocalAddress, to Any when the caller gave no local address.
            if (Socket.AddressFamily == AddressFamily.InterNetwork)
            {
                var v4 = new MulticastOption(multicastAddress);   // groupIP의 조인
                if (ifIndex >= 0)
                    v4.InterfaceIndex = ifIndex; // NIC 지정
                else if (source != null)
                    v4.LocalAddress = source;   // ASM에서는 비워 두면 커널이 기본 NIC 선택
                return v4;
            }
            else if (Socket.AddressFamily == AddressFamily.InterNetworkV6)
            {
                var v6 = new IPv6MulticastOption(multicastAddress);
                if (ifIndex >= 0)
                    v6.InterfaceIndex = ifIndex;   // 0: OS 기본 인터페이스
                return v6;
            }
            else
            {
                throw new NotSupportedException($"Socket address family {Socket.AddressFamily} not supported, expecting InterNetwork or InterNetworkV6");
            }
        }
        /// <summary>
        /// Membership options must be set at the IP or IPv6 level that matches the socket; other
        /// families fall to Socket level, where building the option throws anyway.
        /// </summary>
        private SocketOptionLevel GetSocketOptionLevelByAddressFamily()
        {
            return Socket.AddressFamily switch
            {
                AddressFamily.InterNetwork => SocketOptionLevel.IP,
                AddressFamily.InterNetworkV6 => SocketOptionLevel.IPv6,
                _ => SocketOptionLevel.Socket
            };
        }

        /// <summary>
        /// Binding also makes the transport Active, so Connect and JoinMulticast are already Active
        /// when Bind returns, before FireActive runs.
        /// </summary>
        protected override void Bind0(EndPoint localEp)
        {
            base.Bind0(localEp);  // 소켓 Bind
            CacheLocalAddress();  // 로컬 끝점 캐시
            SetState(TransportState.Active); // Open이 되어있는 상태 중 Active 만 설정 => Open | Active 인 경우, 오픈 된 상태에서 Read / Write 가 가능하다.
        }

        /// <summary>
        /// Validates the group on the caller's thread, then runs the join through
        /// Operation.InvokeLater on EventLoop; exceptions thrown there, such as the already-open
        /// error, go to FireExceptionCaught instead of the caller.
        /// </summary>
        public void JoinMulticast(IPAddress multicastAddress,
            int port,
            NetworkInterface networkInterface = null,
            IPAddress localAddress = null)
        {
            _ = multicastAddress ?? throw new ArgumentNullException("multicastAddress");

            if (!IsMulticastAddress(multicastAddress))
            {
                throw new ArgumentException("Invalid multicast address", "multicastAddress");
            }

            Operation.InvokeLater(EventLoop, () =>
            {
                try
                {
                    DoJoinMulticast(multicastAddress, port, networkInterface, localAddress);
                }
                catch (Exception ex)
                {
                    FireExceptionCaught(ex);
                }
            });
        }


        private void DoJoinMulticast(IPAddress multicastAddress,
            int port,
            NetworkInterface networkInterface = null,
            IPAddress localAddress = null)
        {
            if (!IsMulticastAddress(multicastAddress))
            {
                throw new ArgumentException("Invalid multicast address", "multicastAddress");
            }

            // TrySetState fails when Open is already set, so a transport started by Connect or an
            // earlier join cannot join again until it is disconnected.
            if (!TrySetState(TransportState.Open))
            {
                throw new InvalidOperationException($"Already connected");
            }

            // 2) 소켓 패밀리를 그룹에 맞춘다 (아직 바인드 전이라 안전)
            EnsureSocketAddressFamily(multicastAddress.AddressFamily);

            // A null local address binds to Any of the group's family, which the socket now has.
            if (localAddress == null)
                localAddress = multicastAddress.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any;

            // From here on, failures clear Open and are only logged rather than thrown, so
            // FireExceptionCaught does not see them.
            try
            {
                Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);

                // 4) 공통 로컬 포트에 바인드 (패밀리 일치 보장)
                var effectiveLocal = new IPEndPoint(localAddress, port);
                Bind(effectiveLocal);

                // 5) 조인 (바인드된 패밀리/인터페이스 기준)
                var mcastOpt = CreateMulticastOption(multicastAddress, networkInterface, localAddress);
                var level = GetSocketOptionLevelByAddressFamily();
                Socket.SetSocketOption(level, SocketOptionName.AddMembership, mcastOpt);
                // A multicast TTL of 2 lets group datagrams sent from this socket pass at most one
                // router beyond the local network.
                Socket.SetSocketOption(level, SocketOptionName.MulticastTimeToLive, 2);


                // 6) 원격지를 그룹/포트로 고정 (ReceiveFrom이 그룹 트래픽만 받도록)
                SetRemoteAddress(new IPEndPoint(multicastAddress, port));
                _isMulticast = true;

                // 7) 활성화
                FireActive();
            }
            catch (Exception ex)
            {
                ResetState(TransportState.Open);
                WriteExceptionLog($"Failed To Join Multicast : {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Runs on the caller's thread, not the event loop; a null endpoint is ignored without
        /// changing state, and bind failures clear Open and are logged, not thrown.
        /// </summary>
        public void Connect(EndPoint remoteEp)
        {
            if (remoteEp == null)
            {
                return;
            }

            if (!TrySetState(TransportState.Open))
            {
                throw new InvalidOperationException($"Already connected");
            }

            try
            {
                Bind(_anyRemoteEndPoint);   // 바인딩하지 않으면 수신이 되지 않으므로, AnyEndPoint로 항상 바인드가 된다.
                SetRemoteAddress(remoteEp); // UDP에서 Connect 는 데이터를 주고받는 목표 고정 만 의미하므로 RemoteAddress 에 저장하여 해결한다.
                _isMulticast = false;
                FireActive();
            }
            catch (Exception ex)
            {
                ResetState(TransportState.Open);
                WriteExceptionLog($"Failed To Connect : {ex.Message}", ex);

            }
        }

        /// <summary>
        /// Runs on the caller's thread and resets only state and the remote address; the socket
        /// stays bound.
        /// </summary>
        public void Disconnect()
        {
            // 이미 닫혀있다면 할게 없다.
            if (!IsOpen)
            {
                return;
            }

            FinishDisconnect();
        }


        /// <summary>
        /// A null destination throws, but while the transport is not Active the message is dropped
        /// silently; the enqueue itself goes through Operation.DoSuppressOperation.
        /// </summary>
        public void WriteTo(ReadOnlyMemory<byte> message, EndPoint remote)
        {
            _ = remote ?? throw new ArgumentNullException("remote");

            if (!IsActive)
            {
                return;
            }

            Operation.DoSuppressOperation(() => WriteTo0(message, remote));
        }
        /// <summary>
        /// Replies to the sender of a received datagram by reusing the endpoint that DoFinishRead
        /// stored in its context.
        /// </summary>
        public void WriteTo(ReadOnlyMemory<byte> message, RemoteSequencedBufferContext received)
        {
            _ = received ?? throw new ArgumentNullException(nameof(received));

            if (received.RemoteAddress == null)
                throw new ArgumentException("수신 컨텍스트에 원격지 주소가 없습니다.", nameof(received));

            WriteTo(message, received.RemoteAddress);
        }
        private void WriteTo0(ReadOnlyMemory<byte> message, EndPoint remote)
        {
            // Carrying the destination inside the context lets BeginSend pick it per datagram
            // instead of using RemoteAddress.
            var writeContext = new RemoteSequencedBufferContext(remote, message);

            EnqueueSend(writeContext);
        }

        /// <summary>
        /// Validation runs on the caller's thread; unless the transport is Open and joined to a
        /// group, the call returns quietly, and the drop itself runs later on EventLoop.
        /// </summary>
        public void LeaveMulticast(IPAddress multicastAddress,
            NetworkInterface networkInterface = null,
            IPAddress localAddress = null)
        {
            _ = multicastAddress ?? throw new ArgumentNullException("multicastAddress");

            if (!IsMulticastAddress(multicastAddress))
            {
                throw new ArgumentException("Invalid multicast address", "multicastAddress");
            }

            if (!IsOpen || !_isMulticast)
            {
                return;
            }

            Operation.InvokeLater(EventLoop, () => DoLeaveMulticast(multicastAddress, networkInterface, localAddress));
        }

        // Disconnect가 원복(Reset) 개념일 뿐 LeaveMulticast(해당 그룹주소 지단 => Unsubscribe)을 의미하지는 않는다.
        private void DoLeaveMulticast(IPAddress multicastAddress,
            NetworkInterface networkInterface = null,
            IPAddress localAddress = null)
        {
            try
            {
                // RemoteAddress is an IPEndPoint after a join; otherwise no membership is dropped,
                // but the transport is still reset. If the drop throws, FinishDisconnect is
                // skipped and the transport stays open.
                if (RemoteAddress is IPEndPoint)
                {

                    var level = GetSocketOptionLevelByAddressFamily();

                    Socket.SetSocketOption(level, SocketOptionName.DropMembership, CreateMulticastOption(multicastAddress, networkInterface, localAddress));
                }

                FinishDisconnect();
            }
            catch (Exception ex)
            {
                WriteExceptionLog($"Failed To LeaveMulticast : {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Clears Open and Active together and forgets the peer and the multicast flag before
        /// raising the inactive event, so handlers see the reset state.
        /// </summary>
        private void FinishDisconnect()
        {
            ResetState(TransportState.Open | TransportState.Active);
            _isMulticast = false;
            InvalidateRemoteAddress();
            FireInactive();
        }

        /// <summary>
        /// ReceiveFromAsync needs an endpoint of the socket's family as a template; on completion,
        /// args.RemoteEndPoint holds the real sender, which DoFinishRead copies into the packet.
        /// The result is true while pending and false if it finished synchronously.
        /// </summary>
        protected override bool BeginReceive(AsyncSocketEventArgs readOp)
        {
            // 리스너는 항상 Any 로 받는 구조
            readOp.RemoteEndPoint = _anyRemoteEndPoint;
            return Socket.ReceiveFromAsync(readOp);
        }



        /// <summary>
        /// Every send is a SendToAsync, so a context with its own address goes there, and anything
        /// else goes to the RemoteAddress stored by Connect or the multicast join.
        /// </summary>
        protected override bool BeginSend(AsyncSocketEventArgs writeOp)
        {
            if(writeOp.UserToken is RemoteSequencedBufferContext ctx && ctx.RemoteAddress != null)
            {
                writeOp.RemoteEndPoint = ctx.RemoteAddress;  // WriteTo로 들어온 목적지
            }
            else
            {
                //멀티캐스트나 Connect 사용 경우 Remote원격지 사용
                writeOp.RemoteEndPoint = RemoteAddress;
            }

            return Socket.SendToAsync(writeOp);
        }


        /// <summary>
        /// Reports int.MaxValue as the chunk limit, so this transport adds no size cap of its own.
        /// </summary>
        protected override int MaxWriteChunkSize
        {
            get { return int.MaxValue; }
        }

        /// <summary>
        /// Besides marking Open and Active and caching the peer, it clears the multicast flag, so a
        /// later LeaveMulticast does nothing.
        /// </summary>
        protected override void DoFinishConnect(AsyncSocketEventArgs args)
        {
            SetState(TransportState.Open | TransportState.Active);
            CacheRemoteAddress();
            _isMulticast = false;
        }

        protected override void DoFinishDisconnect(AsyncSocketEventArgs args)
        {
            FinishDisconnect();
        }

        /// <summary>
        /// A finished receive is handled exactly like a finished read.
        /// </summary>
        protected override void DoFinishReceive(AsyncSocketEventArgs args)
        {
            DoFinishRead(args);
        }

        /// <summary>
        /// For UDP, connected just means Open, set by Connect or a multicast join; no handshake
        /// takes place.
        /// </summary>
        public override bool IsConnected => IsOpen;

        /// <summary>
        /// Replaces the default destination without checking or changing state, so it works before
        /// or after Connect.
        /// </summary>
        public void SetRemoteEndPoint(EndPoint remoteEp)
        {
            SetRemoteAddress(remoteEp);
        }

        protected override void DoFinishRead(AsyncSocketEventArgs args)
        {
            // ResetState returns the state as it was before ReadScheduled was cleared, and that
            // snapshot decides whether the datagram is kept; the early return below does not start
            // another read.
            TransportState prev = ResetState(TransportState.ReadScheduled);

            // Active 상태가 아니면 수신 데이터를 버리고 버퍼를 해제해야 한다.
            // ReadScheduled 상태가 아니어도 무조건 버퍼를 해제해야 한다.
            if ((prev & TransportState.Active) == 0)
            {
                ReturnReadOperation(args);          // ← 무조건 반납
                return;
            }

            bool isError = false;

            try
            {
                args.Validate();

                // Only the received bytes are kept: with a 2048-byte buffer and 42 bytes
                // transferred, the packet holds a 42-byte slice tagged with the sender endpoint.
                var packet = new RemoteSequencedBufferContext
                (
                    args.RemoteEndPoint,
                    args.MemoryBuffer.Slice(0, args.BytesTransferred)
                );

                // TryWrite returns false when the channel cannot take the packet right now, for
                // example when it is full or completed; the packet is then released and the
                // datagram is lost.
                if (!ReceiveChannel.Writer.TryWrite(packet))
                {
                    packet.Release();
                }
            }
            // Windows에서는 ICMP Port Unreachable 이 UDP 소켓에 ConnectionReset 으로 보고된다. 수신 루프는 정상이므로 로그만 남기고 계속한다.
            catch (SocketException se) when (se.SocketErrorCode == SocketError.ConnectionReset)
            { 
                WriteLog("Remote endpoint unreachable (ConnectionReset). Continuing.");
            }
            catch (Exception ex)
            {
                WriteExceptionLog($"Caught in DoFinishRead: {ex.Message}", ex);
                isError = true;
            }
            finally
            {
                // An error other than ConnectionReset disposes the transport; otherwise the next
                // read starts only while ReadPending and AutoRead both hold, so a stopped or
                // manual reader is not rearmed.
                ReturnReadOperation(args);

                if (isError)
                {
                    Dispose();
                }
                else if (ReadPending && AutoRead)
                {
                    DoBeginRead(ReadBufferSize);
                }
            }
        }
    }
}
