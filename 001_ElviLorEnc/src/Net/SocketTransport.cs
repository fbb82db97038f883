/*
 * Builds the socket layer of the transport stack: a base class that owns the Socket, caches its
 * endpoints and routes every completed SocketAsyncEventArgs back to its transport, and a generic
 * layer that starts connect, disconnect, read and write operations. Each operation starts through
 * a Socket *Async call. When it finishes asynchronously, the Completed event reaches
 * OnIoCompleted, which picks a callback by LastOperation. When it finishes synchronously, the
 * starter dispatches the same callback itself. Callbacks land in the explicit
 * ISocketTransportInternal methods, which call the overridable DoFinish hooks that derived
 * transports use to update state flags and return pooled operations.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using ElviLor.Enc.Common;

namespace ElviLor.Enc.Net;

public abstract class SocketTransport : AbstractTransport<SocketTransport>, ISocketTransportInternal, ISocketTransport
{
	#region Fields
	/// <summary>
	/// Shared handler attached to every AsyncSocketEventArgs in its constructor, so one delegate
	/// instance serves all operations of all transports.
	/// </summary>
	internal static readonly EventHandler<SocketAsyncEventArgs> IoCompletedCallback = OnIoCompleted;
	/// <summary>
	/// Each callback takes the transport and the event args as untyped objects; a first argument
	/// that is not an ISocketTransportInternal turns the call into a no-op.
	/// </summary>
	protected static readonly Action<Object?, Object?> AcceptCallbackAction = (u, e) => (u as ISocketTransportInternal)?.FinishAccept((e as IEventArg)!);

	protected static readonly Action<Object?, Object?> ConnectCallbackAction = (u, e) => (u as ISocketTransportInternal)?.FinishConnect((e as IEventArg)!);

	protected static readonly Action<Object?, Object?> DisconnectCallbackAction = (u, e) => (u as ISocketTransportInternal)?.FinishDisconnect((e as IEventArg)!);

	protected static readonly Action<Object?, Object?> ReadCallbackAction = (u, e) => (u as ISocketTransportInternal)?.FinishRead((e as IEventArg)!);

	protected static readonly Action<Object?, Object?> ReceiveCallbackAction = (u, e) => (u as ISocketTransportInternal)?.FinishReceive((e as IEventArg)!);

	protected static readonly Action<Object?, Object?> WriteCallbackAction = (u, e) => (u as ISocketTransportInternal)?.FinishWrite((e as IEventArg)!);

	/// <summary>
	/// Maps the finished operation kind to its callback. Send and SendTo share the write path,
	/// Receive goes to FinishRead, and ReceiveFrom and ReceiveMessageFrom go to FinishReceive.
	/// Kinds missing from the table, such as None, are ignored by OnIoCompleted.
	/// </summary>
	private static readonly Dictionary<SocketAsyncOperation, Action<IEventLoop, ISocketTransportInternal, AsyncSocketEventArgs>> OperationHandlers = new()
	{
		 { SocketAsyncOperation.Accept, (loop, instance, op) => DoOperation(loop, instance, op, AcceptCallbackAction) },
		 { SocketAsyncOperation.Connect, (loop, instance, op) => DoOperation(loop, instance, op, ConnectCallbackAction) },
		 { SocketAsyncOperation.Disconnect, (loop, instance, op) => DoOperation(loop, instance, op, DisconnectCallbackAction) },
		 { SocketAsyncOperation.Send, (loop, instance, op) => DoOperation(loop, instance, op, WriteCallbackAction) },
		 { SocketAsyncOperation.SendTo, (loop, instance, op) => DoOperation(loop, instance, op, WriteCallbackAction) },
		 { SocketAsyncOperation.Receive, (loop, instance, op) => DoOperation(loop, instance, op, ReadCallbackAction) },
		 { SocketAsyncOperation.ReceiveFrom, (loop, instance, op) => DoOperation(loop, instance, op, ReceiveCallbackAction) },
		 { SocketAsyncOperation.ReceiveMessageFrom, (loop, instance, op) => DoOperation(loop, instance, op, ReceiveCallbackAction) }
	};

	#endregion Fields

	#region Properties
	public Socket Socket { get; protected set; } // Protected

	/// <summary>
	/// Both addresses are read through the caches below, so after the first successful lookup the
	/// socket is not queried again until an Invalidate call clears the field.
	/// </summary>
	public EndPoint? LocalAddress => CacheLocalAddress();
	public EndPoint? RemoteAddress => CacheRemoteAddress();

	/// <summary>
	/// Socket.Poll with SelectRead reports readable both when data is waiting and when the peer has
	/// closed. Readable with zero Available bytes is treated as closed, so a remotely shut
	/// connection reads as false before Connected changes.
	/// </summary>
	public virtual Boolean IsConnected => Socket.SocketConnected();
	/// <summary>
	/// Volatile so that an address cached or invalidated on one thread is seen by callbacks running
	/// on another.
	/// </summary>
	private volatile EndPoint? _localAddress;
	private volatile EndPoint? _remoteAddress;
	#endregion Properties

	protected void InvalidateLocalAddress() => _localAddress = null;
	protected void InvalidateRemoteAddress() => _remoteAddress = null;

	/// <summary>
	/// Hooks for derived classes; the server transport replaces the remote one with null because a
	/// listening socket has no peer.
	/// </summary>
	protected virtual EndPoint? LocalAddressInternal => this.Socket.LocalEndPoint;
	protected virtual EndPoint? RemoteAddressInternal => this.Socket.RemoteEndPoint;

	public SocketTransport(Socket socket) : base(null)
	{
		Socket = socket;
	}

	#region Cache Management

	/// <summary>
	/// A null result from LocalAddressInternal is not remembered, so each call retries the lookup
	/// until the socket reports an address. A closed or disposed socket yields null instead of
	/// throwing.
	/// </summary>
	protected EndPoint? CacheLocalAddress()
	{
		try
		{
			if (_localAddress is null)
			{
				_localAddress = LocalAddressInternal;
			}

			return _localAddress;
		}
		catch (Exception ex) when (ex is SocketException or ObjectDisposedException)
		{
			return null;
		}
	}

	/// <summary>
	/// Same rule as the local address: only a non-null endpoint sticks, and socket errors or
	/// disposal give null.
	/// </summary>
	protected EndPoint? CacheRemoteAddress()
	{
		try
		{
			if (_remoteAddress is null)
			{
				_remoteAddress = RemoteAddressInternal;
			}

			return _remoteAddress;
		}
		catch (Exception ex) when (ex is SocketException or ObjectDisposedException)
		{
			return null;
		}
	}

	protected void SetLocalAddress(EndPoint localAddress) => _localAddress = localAddress;
	protected void SetRemoteAddress(EndPoint remoteAddress) => _remoteAddress = remoteAddress;

	protected virtual void DoFinishAccept(AsyncSocketEventArgs args)
	{
	}

	/// <summary>
	/// The base connect hook only marks the transport Open; TcpTransport replaces it to set Active
	/// as well.
	/// </summary>
	protected virtual void DoFinishConnect(AsyncSocketEventArgs args)
	{
		SetState(TransportState.Open);
	}

	protected virtual void DoFinishDisconnect(AsyncSocketEventArgs args)
	{
		ResetState(TransportState.Open | TransportState.Active);
	}

	protected virtual void DoFinishRead(AsyncSocketEventArgs args)
	{
	}

	protected virtual void DoFinishReceive(AsyncSocketEventArgs args)
	{
	}

	protected virtual void DoFinishWrite(AsyncSocketEventArgs args)
	{
	}

	#endregion Cache Management

	#region ISocketTransportInternal Implementation

	void ISocketTransportInternal.FinishAccept(IEventArg args)
	{
		DoFinishAccept((AsyncSocketEventArgs)args);
	}

	/// <summary>
	/// A failed SocketError becomes a SocketException from Validate, so FireActive only runs after
	/// a successful connect. On every path the connect args are disposed here, so they must not be
	/// reused.
	/// </summary>
	void ISocketTransportInternal.FinishConnect(IEventArg args)
	{
		try
		{
			args.Validate();
			DoFinishConnect((AsyncSocketEventArgs)args);
			FireActive();
		}
		catch (Exception ex)
		{
			FireExceptionCaught(ex);
		}
		finally
		{
			args.Dispose();
		}
	}

	/// <summary>
	/// Unlike connect, the disconnect hook and FireInactive run even when the operation failed, so
	/// a completed disconnect always clears Open and Active.
	/// </summary>
	void ISocketTransportInternal.FinishDisconnect(IEventArg args)
	{
		try
		{
			args.Validate();
		}
		catch (Exception ex)
		{
			FireExceptionCaught(ex);
		}
		finally
		{
			DoFinishDisconnect((AsyncSocketEventArgs)args);
			FireInactive();
			args.Dispose();
		}
	}

	void ISocketTransportInternal.FinishRead(IEventArg args)
	{
		DoFinishRead((AsyncSocketEventArgs)args);
	}

	void ISocketTransportInternal.FinishReceive(IEventArg args)
	{
		DoFinishReceive((AsyncSocketEventArgs)args);
	}

	void ISocketTransportInternal.FinishWrite(IEventArg args)
	{
		DoFinishWrite((AsyncSocketEventArgs)args);
	}

	#endregion ISocketTransportInternal Implementation

	/// <summary>
	/// The args are cast back to AsyncSocketEventArgs to reach the owning transport. The event loop
	/// comes from that transport's channel and is null when the transport has no channel.
	/// </summary>
	private static void OnIoCompleted(Object? sender, SocketAsyncEventArgs args)
	{
		// Rehydrate.
		var ea = (AsyncSocketEventArgs)args;

		var instance = ea.Instance;
		var eventLoop = instance.TransportChannel?.EventLoop;

		if (OperationHandlers.TryGetValue(args.LastOperation, out var handler))
		{
			handler(eventLoop!, instance, ea);
		}
	}

	#region Address Hooking
	// Derived classes like TcpTransport or TcpServerTransport can override these methods to hook any special addresses.
	protected virtual void Bind0(EndPoint localEp)
	{
	}

	public virtual void Bind(EndPoint localEp)
	{
		// An already bound socket is not bound again, but Bind0 still runs, so a transport that
		// was disconnected while bound becomes active again on the next Connect.
		if (Socket.IsBound)
		{
			Bind0(localEp);
			return;
		}

		// A null endpoint on an unbound socket leaves it unbound and skips Bind0.
		if (localEp is null)
		{
			return;
		}

		Socket.Bind(localEp);
		Bind0(localEp);
	}
	#endregion
}

public abstract class SocketTransport<TTransport> : SocketTransport
	where TTransport : SocketTransport<TTransport>
{
	protected SocketTransport(Socket socket) : base(socket)
	{
	}

	#region Protected Methods

	/// <summary>
	/// Performs the actual connection operation.
	/// </summary>
	/// <param name="connOp"></param>
	protected virtual void DoConnect(AsyncSocketEventArgs connOp)
	{
		// Execute operation on thread this channel was registered to
		if (Operation.DoSuppressOperation(() => Socket.ConnectAsync(connOp)) == false)
		{
			// Socket.ConnectAsync returns false when it completed synchronously, and then the
			// Completed event is not raised, so the connect callback is dispatched here instead;
			// every starter below follows the same pattern.
			DoOperation(EventLoop, this, connOp, ConnectCallbackAction);
		}
	}

	/// <summary>
	/// Performs the actual disconnection operation.
	/// </summary>
	/// <param name="disconnOp"></param>
	public virtual void DoDisconnect(AsyncSocketEventArgs disconnOp)
	{
		// A transport that is not Open ignores the request.
		if (!IsInState(TransportState.Open))
		{
			return;
		}

		// Execute operation on thread this channel was registered to
		if (Operation.DoSuppressOperation(() => Socket.DisconnectAsync(disconnOp)) == false)
		{
			DoOperation(EventLoop, this, disconnOp, DisconnectCallbackAction);
		}
	}

	protected AsyncSocketEventArgs PrepareWriteOperation(IReadOnlyRentedBuffer<Byte> buffer)
	{
		// The factory builds a new write operation with no buffer preset when
		// PrepareWriteOperation needs one, since the rented buffer supplies the data.
		return this.PrepareWriteOperation(buffer, () => new AsyncSocketEventArgs(this, false));
	}

	protected AsyncSocketEventArgs PrepareReadOperation(Int32 bufferSize = 4096)
	{
		return this.PrepareReadOperation(bufferSize, () => new AsyncSocketEventArgs(this, setEmptyBuffer: true));
	}

	/// <summary>
	/// Base class implementation of beginning a new read operation of bytes.
	/// Derived classes can override this to do special initiations such as buffer registration for SocketTransport.
	/// </summary>
	/// <param name="readOp"></param>
	/// <returns></returns>
	protected virtual Boolean BeginReceive(AsyncSocketEventArgs readOp)
	{
		return Socket.ReceiveAsync(readOp);
	}

	/// <summary>
	/// Base class that begins a new write operation of a list of <see cref="ArraySegment{Byte}"/> instances.
	/// Derived classes can override to do special stuff.
	/// </summary>
	/// <param name="writeOp"></param>
	/// <returns></returns>
	protected virtual Boolean BeginSend(AsyncSocketEventArgs writeOp)
	{
		return Socket.SendAsync(writeOp);
	}

	#endregion Protected Methods

	#region Implementation of AbstractTransport

	/// <summary>
	/// Any failure while starting a receive returns the prepared operation and disposes the whole
	/// transport, so a read that cannot start ends the connection.
	/// </summary>
	protected override void ScheduledRead(Int32 bufferSize = 4096)
	{
		AsyncSocketEventArgs? op = null;

		try
		{
			op = PrepareReadOperation(bufferSize);

			if (Operation.DoSuppressOperation(() => BeginReceive(op)) == false)
			{
				DoOperation(EventLoop, this, op, ReadCallbackAction);
			}
		}
		catch (Exception exReading)
		{
			if (op is not null)
			{
				ReturnReadOperation(op);
			}

			WriteExceptionLog("Start Receiving Caught : " + exReading.Message, exReading);
			Dispose();
		}
	}

	/// <summary>
	/// Only AsyncSocketEventArgs can be sent; anything else returns false. A SocketException
	/// returns the operation and propagates to the caller, while any other exception is logged,
	/// disposes the transport and also yields false.
	/// </summary>
	protected override Boolean ScheduledWrite(IEventArg obj)
	{
		// Client socket is open, process message from queue
		if (obj is AsyncSocketEventArgs writeOp)
		{
			try
			{
				if (Operation.DoSuppressOperation(() => BeginSend(writeOp)) == false)
				{
					DoOperation(EventLoop, this, writeOp, WriteCallbackAction);
				}

				return true;
			}
			catch (SocketException)
			{
				ReturnWriteOperation(writeOp);
				throw;
			}
			catch (Exception ex)
			{
				WriteExceptionLog("Write Caught : " + ex.Message, ex);
				Dispose();
			}
		}

		return false;
	}

	/// <summary>
	/// Shutdown errors from an already closed or disposed socket are ignored so that Close still
	/// runs.
	/// </summary>
	protected override void Close0()
	{
		try
		{
			Socket.Shutdown(SocketShutdown.Both);
		}
		catch (Exception ex) when (ex is SocketException or ObjectDisposedException)
		{
		}

		Socket.Close();
	}

	/// <summary>
	/// Shutdown is attempted only when TryResetState reports that Active was cleared; Open is
	/// cleared regardless, and the socket is disposed in every case.
	/// </summary>
	protected override void DoClose()
	{
		var ok = TryResetState(TransportState.Active);
		_ = TryResetState(TransportState.Open);

		if (ok)
		{
			try
			{
				Socket.Shutdown(SocketShutdown.Both);
			}
			catch (Exception ex) when (ex is SocketException or ObjectDisposedException)
			{
			}
		}

		Socket.Dispose();
	}

	/// <summary>
	/// Sends one operation at a time until the buffer is drained. Each pass waits for its
	/// operation's task, and DoFinishWrite advances the rented buffer held in UserToken by
	/// BytesTransferred. A partial send of 600 of 1000 bytes therefore leaves 400 readable and
	/// starts another pass. If DoWrite cannot schedule the operation, it is returned and an
	/// InvalidOperationException is thrown.
	/// </summary>
	protected override async Task SendBufferAsync(IReadOnlyRentedBuffer<Byte> buf)
	{
		while (buf.IsReadable)
		{
			// Create a new Async Operation
			var op = PrepareWriteOperation(buf);
			var tcs = op.InitializeTaskCompletionSource();

			// Perform the socket Send operation.
			if (!DoWrite(op))
			{
				ReturnWriteOperation(op);
				throw new InvalidOperationException("쓰기 작업을 예약하지 못했습니다.");
			}

			await tcs.Task;
		}

		Flush();
	}

	protected override IReadOnlyRentedBuffer<Byte> CreateSendBuffer(ReadOnlyMemory<Byte> message)
	{
		// Tags the outgoing bytes with the cached remote endpoint.
		return new RemoteSequencedBufferContext(this.RemoteAddress!, message);
	}

	#endregion Implementation of AbstractTransport

	#region Implementation of SocketTransport

	/// <summary>
	/// A successful send advances the buffer. WouldBlock only logs a warning and leaves the buffer
	/// unadvanced, and any other error is logged rather than thrown. WriteScheduled is cleared and
	/// the operation returned on every path.
	/// </summary>
	protected override void DoFinishWrite(AsyncSocketEventArgs args)
	{
		try
		{
			if (args.SocketError == SocketError.Success)
			{
				if (args.BytesTransferred > 0)
				{
					(args.UserToken as IReadOnlyRentedBuffer<Byte>)?.Advance(args.BytesTransferred);
				}
			}
			else if (args.SocketError == SocketError.WouldBlock)
			{
				WriteLog("Socket WouldBlocking", LogLevel.Warning);
			}
			else
			{
				throw new SocketException((Int32)args.SocketError);
			}
		}
		catch (Exception wex)
		{
			WriteExceptionLog("Caught in DoFinishWrite: " + wex.Message, wex);
		}
		finally
		{
			ResetState(TransportState.WriteScheduled);
			ReturnWriteOperation(args);
		}
	}

	#endregion Implementation of SocketTransport

	/// <summary>
	/// Lets a transport be passed wherever a Socket is expected.
	/// </summary>
	public static implicit operator Socket(SocketTransport<TTransport> instance) => instance.Socket;
}
