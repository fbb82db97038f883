/*
 * Implements TCP client and server transports on the generic socket transport. A TcpTransport
 * either connects or wraps an accepted socket and keeps a bounded send queue. On each completed
 * receive it slices the received bytes into a RemoteSequencedBufferContext, pushes it to the
 * receive channel and rearms the read while reads are pending. TcpServerTransport binds and
 * listens, keeps at most one pooled accept outstanding and caps live clients with a semaphore.
 * Each accepted client is either handed to a pipeline or tracked by key for Broadcast and
 * SendToClient. Disposal tokens tie client removal, permit release and pool draining to each
 * object's lifetime.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Disposables;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using ElviLor.Enc.Common;

namespace ElviLor.Enc.Net;

public class TcpTransport : SocketTransport<TcpTransport>, IConnectable
{
	#region Properties

	public Boolean NoDelay
	{
		get => this.Socket.NoDelay;
		set => this.Socket.NoDelay = value;
	}

	public override ChannelType TransportChannelType => ChannelType.Tcp;
	/// <summary>
	/// Capacity of the send channel: once five buffers are queued, further writers wait for room
	/// instead of dropping data.
	/// </summary>
	public Int32 BackpressureCount { get; } = 5;

	#endregion Properties

	#region Constructors

	/// <summary>
	/// isClientSocket marks a socket that is already connected, such as one returned by an accept,
	/// so it starts Open and Active; otherwise the transport stays closed until a connect
	/// completes.
	/// </summary>
	public TcpTransport(Socket socket, Boolean isClientSocket = false) : base(socket)
	{
		if (isClientSocket)
		{
			SetState(TransportState.Open | TransportState.Active);
		}
	}

	/// <summary>
	/// Creates a new tcp-transport which uses a default socket, 
	/// this constructor only for client-transport.
	/// </summary>
	public TcpTransport() : this(new Socket(SocketType.Stream, ProtocolType.Tcp), isClientSocket: false)
	{
	}

	/// <summary>
	/// Creates a new tcp-transport which uses a explicit addressfamily socket, 
	/// this constructor only for client-transport.
	/// </summary>
	public TcpTransport(AddressFamily addressFamily) : this(new(addressFamily, SocketType.Stream, ProtocolType.Tcp), isClientSocket: false)
	{
	}
	#endregion Constructors

	protected override Channel<IReadOnlyRentedBuffer<Byte>> CreateSendChannel()
	{
		return Channel.CreateBounded<IReadOnlyRentedBuffer<Byte>>(new BoundedChannelOptions(BackpressureCount)
		{
			// Using wait policy to ensure no drop occurs, preventing the connection close in nature. 
			FullMode = BoundedChannelFullMode.Wait
		});
	}

	#region Public Methods

	/// <summary>
	/// Connects to remote <see cref="EndPoint" />
	/// </summary>
	/// <param name="remoteEp"></param>
	public void Connect(EndPoint remoteEp)
	{
		// The connect args carry the target endpoint. If DoConnect throws before the operation is
		// queued they are disposed here; otherwise FinishConnect disposes them when the connect
		// completes.
		var connOp = new AsyncSocketEventArgs(this)
		{
			RemoteEndPoint = remoteEp
		};

		try
		{
			DoConnect(connOp);
		}
		catch
		{
			connOp.Dispose();
			throw;
		}
	}

	public void Disconnect()
	{
		// Avoids allocating disconnect args when the transport is not Open.
		if (!IsInState(TransportState.Open))
		{
			return;
		}

		var disconnOp = new AsyncSocketEventArgs(this);
		DoDisconnect(disconnOp);
	}
	#endregion Public Methods

	#region ISocketTransportInternal Implementation

	protected override void DoFinishConnect(AsyncSocketEventArgs args)
	{
		// Fills both address caches while the socket is freshly connected, so later lookups do not
		// query it.
		SetState(TransportState.Open | TransportState.Active);

		// Get Addresses.
		CacheLocalAddress();
		CacheRemoteAddress();
	}

	protected override void DoFinishDisconnect(AsyncSocketEventArgs args)
	{
		ResetState(TransportState.Open | TransportState.Active);
	}

	protected override void DoFinishRead(AsyncSocketEventArgs args)
	{
		// ResetState clears ReadScheduled, and its returned state is tested for Active. A
		// transport that is no longer Active just returns the operation without touching the
		// received data.
		if ((ResetState(TransportState.ReadScheduled) & TransportState.Active) == 0)
		{
			ReturnReadOperation(args);
			return;
		}

		var processDisconnect = false;

		try
		{
			args.Validate();

			// Zero bytes from a successful TCP receive means the peer closed its side.
			if (args.BytesTransferred == 0)
			{
				WriteLog("Client disconnected gracefully");
				processDisconnect = true;
			}
			else
			{
				// Take ownership of the buffer.
				var buf = args.MemoryBuffer![..args.BytesTransferred];
				// For a 4096-byte read that received 100 bytes, only the first 100 bytes of the
				// operation's buffer are wrapped with the endpoint.
				var rsbc = new RemoteSequencedBufferContext(args.RemoteEndPoint!, buf);

				// If the receive channel refuses the item, the buffer is released here.
				if (!ReceiveChannel.Writer.TryWrite(rsbc))
				{
					rsbc.Release();
				}
			}
		}
		catch (Exception ex)
		{
			WriteExceptionLog($"Caught in DoFinishRead: {ex.Message}", ex);
			processDisconnect = true;
		}
		finally
		{
			// The operation is always returned first. Then the transport is torn down after a
			// close or error, or the next read starts when reads are still pending and AutoRead is
			// on.
			ReturnReadOperation(args);

			if (processDisconnect)
			{
				DisposeAfterReceived();
			}
			else if (this.ReadPending && this.AutoRead)
			{
				DoBeginRead(this.ReadBufferSize);
			}
		}
	}

	#endregion ISocketTransportInternal Implementation
}

/// <summary>
/// <see cref="TcpServerTransport" /> itself cannot be used to communicate with remote transport, but only with client <see cref="TcpTransport" />s 
/// accepted with the <see cref="TcpServerTransport.DoFinishAccept" /> member and passed on as <see cref="AcceptedTransport" />.
/// </summary>
public class TcpServerTransport : SocketTransport<TcpServerTransport>, IListenable
{
	/// <summary>
	/// Accept operations reused across accepts; the pool is drained and each operation disposed
	/// when the server is disposed.
	/// </summary>
	private readonly EventArgsPool _acceptPool;
	// Client가 늘어날수록 CPU 부하가 커지는 것을 방지하기 위해 연산복잡도 O(1) Collection을 사용한다.
	private readonly ConcurrentDictionary<String, TcpTransport> _clients;
	/// <summary>
	/// One permit per allowed client: a permit is taken on accept and given back when that client
	/// transport is cleaned up.
	/// </summary>
	private readonly SemaphoreSlim _maxConnectionsEnforcer;
	private readonly Int32 _maxConnections;

	#region Constructors

	/// <summary>
	/// Constructs a new TcpServerTransport instance with a socket of AddressFamily.InterNetwork and SocketType.Stream.
	/// </summary>
	public TcpServerTransport(Int32 maxConnections = 1000)
		: base(new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
	{
		_maxConnections = maxConnections;
		_clients = [];
		_maxConnectionsEnforcer = new SemaphoreSlim(maxConnections);
		_acceptPool = new(maxConnections);

		// Client transports are disposed before the semaphore, and the pool is then drained until
		// Pop returns null.
		Token.Add(Disposable.Create(() =>
		 {
			 foreach (var pair in _clients)
			 {
				 pair.Value.Dispose();
			 }
			 _clients.Clear();
			 _maxConnectionsEnforcer.Dispose();

			 while (true)
			 {
				 var acceptOp = _acceptPool.Pop<AsyncSocketEventArgs>();
				 if (acceptOp is null)
				 {
					 break;
				 }
				 acceptOp.Dispose();
			 }
		 }));
	}

	#endregion Constructors

	public void Listen(IPEndPoint localEp)
	{
		Socket.Bind(localEp);
		WriteLog($"Tcp Server Listening {localEp.Port}");
		// The listen backlog uses the same number as the connection cap.
		Socket.Listen(_maxConnections);

		SetState(TransportState.Open | TransportState.Active);
		StartAccept();
		CacheLocalAddress();

		Token.Add(Disposable.Create(() =>
		{
			// The socket is closed only if TryResetState succeeds for Open and Active.
			if (TryResetState(TransportState.Open | TransportState.Active))
			{
				Socket.Close();
			}
		}));
	}

	protected override EndPoint? RemoteAddressInternal => null;
	/// <summary>
	/// Active here means bound, not connected, because a listening socket has no peer.
	/// </summary>
	public override bool IsActive => Socket.IsBound;
	// A listening socket accepts; it is never read from.
	public override bool AutoRead => false;
	public override ChannelType TransportChannelType => ChannelType.Tcp;

	#region Send and Receive

	protected AsyncSocketEventArgs PrepareAcceptOperation()
	{
		// Reuses a pooled operation when one is available; a new one gets no buffer, since accepts
		// need none.
		return _acceptPool.Pop<AsyncSocketEventArgs>() ?? new(this, setEmptyBuffer: false);
	}

	protected void ReturnAcceptOperation(AsyncSocketEventArgs acceptOp)
	{
		// Complete clears any task source attached to the operation before it goes back to the
		// pool.
		acceptOp.Complete();
		_acceptPool.Push(acceptOp);
	}

	/// <summary>
	/// Starts a single accept. On any exception the operation goes back to the pool and no further
	/// accept is started here.
	/// </summary>
	private void StartAccept()
	{

		AsyncSocketEventArgs? acceptOp = null;

		try
		{
			acceptOp = PrepareAcceptOperation();

			if (Operation.DoSuppressOperation(() => Socket.AcceptAsync(acceptOp)) == false)
			{
				DoOperation(EventLoop, this, acceptOp, AcceptCallbackAction);
			}
		}
		catch (SocketException se) when (se.SocketErrorCode == SocketError.OperationAborted)
		{
			WriteLog("Accept operation aborted.");
			ReclaimAcceptOperation(acceptOp);
		}
		catch (SocketException se)
		{
			WriteExceptionLog("Exception on accept : " + se.Message, se);
			ReclaimAcceptOperation(acceptOp);
		}
		catch (ObjectDisposedException oe)
		{
			WriteExceptionLog("Object Disposed " + oe.Message, oe);
			ReclaimAcceptOperation(acceptOp);
		}
		catch (Exception e)
		{
			WriteExceptionLog("Exception : " + e.Message, e);
			ReclaimAcceptOperation(acceptOp);
		}
	}

	private void ReclaimAcceptOperation(AsyncSocketEventArgs? acceptOp)
	{
		if (acceptOp is not null)
		{
			ReturnAcceptOperation(acceptOp);
		}
	}

	protected override void DoFinishAccept(AsyncSocketEventArgs args)
	{
		var clientSocket = args.AcceptSocket;
		// The accepted socket is detached from the args first, so the pooled operation keeps no
		// reference to it.
		args.AcceptSocket = null;

		try
		{
			args.Validate();

			if (clientSocket is null)
			{
				return;
			}

			// Wait(0) takes a permit without blocking. With maxConnections 1000 and 1000 clients
			// alive, the 1001st connection is closed at once.
			if (!_maxConnectionsEnforcer.Wait(0))
			{
				WriteLog($"Max connections({_maxConnections}) reached. Rejecting client.", LogLevel.Warning);
				clientSocket.Dispose();
				return;
			}

			var newTransport = new TcpTransport(clientSocket, isClientSocket: true);
			var clientId = newTransport.Key;
			WriteLog("Tcp Server Accepted..Create Client " + clientId);

			// The permit is released when the client transport is cleaned up; if the semaphore was
			// already disposed, the release is skipped.
			newTransport.AddCleanUpTask(Disposable.Create(_maxConnectionsEnforcer, enforcer =>
			{
				try { enforcer.Release(); } catch (ObjectDisposedException) { }
			}));

			// With a pipeline, the new client is handed on as an AcceptedTransport and never added
			// to _clients, so Broadcast and SendToClient do not reach it.
			if (Pipeline is not null)
			{
				FireDataReceived(new AcceptedTransport(this.TransportChannel, newTransport));
				FireReadCompleted();
			}
			else if (_clients.TryAdd(clientId, newTransport))
			{
				// Removes the client from the dictionary when it is cleaned up.
				newTransport.AddCleanUpTask(Disposable.Create(() =>
				{
					using var _ = new DictionaryRemovalToken<String, TcpTransport>(_clients, clientId);
					WriteLog("client " + clientId + " disconnected");
				}));

				newTransport.Read();
			}
			else
			{
				// A duplicate key disposes the new transport, which also releases its permit
				// through its cleanup task.
				newTransport.Dispose();
			}
		}
		catch (Exception ex)
		{
			WriteExceptionLog($"Process Accept error: {ex.Message}", ex);
			clientSocket?.Dispose();
		}
		finally
		{
			// Whatever happened, the operation is returned and, while the server is open, the next
			// accept starts, so accepts run one after another.
			ReturnAcceptOperation(args);

			if (IsOpen)
			{
				StartAccept();
			}
		}
	}

	public void Broadcast(ReadOnlyMemory<Byte> data)
	{
		// Broadcast only works where clients are tracked in _clients, that is, with no transport
		// channel.
		if (this.TransportChannel is not null)
		{
			throw new InvalidOperationException("파이프라인 모드에서는 Broadcast를 사용할 수 없습니다. 채널을 통해 전송하세요.");
		}

		// Client들에게 데이터 전송
		foreach (var client in _clients.Values)
		{
			try
			{
				client.Write(data);
			}
			catch (Exception)
			{
				// A client whose write throws is disposed, and its cleanup task removes it from
				// the dictionary. ConcurrentDictionary allows that removal during this
				// enumeration, so the loop continues.
				client.Dispose();
			}
		}
	}

	public void SendToClient(String clientId, Byte[] data)
	{
		// An unknown client id is ignored without error.
		if (_clients.TryGetValue(clientId, out var client))
		{
			client.Write((ReadOnlyMemory<Byte>)data);
		}
	}
	#endregion
}
