using System.Buffers;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using ElviLor.Enc.Common;

namespace ElviLor.Enc.Net;

/// <summary>
/// Represents a socket event argument that supports asynchronous task completion and reset, 
/// designed for use with the TcpTransport class.
/// </summary>
/// <remarks>
/// Provides methods to initialize, complete, reset, and validate socket operations, 
/// supporting efficient event-driven socket communication.
/// </remarks>
public class AsyncSocketEventArgs : SocketAsyncEventArgs, IEventArg
{
	private TaskCompletionSource<bool>? _tcs;

	/// <summary>
	/// Initializes a new instance of the AsyncSocketEventArgs class with the specified SocketTransport instance.
	/// </summary>
	/// <param name="instance">The SocketTransport instance to associate with the event argument.</param>
	/// <exception cref="ArgumentNullException"></exception>
	public AsyncSocketEventArgs(SocketTransport instance) : this(instance, true)
	{
	}

	/// <summary>
	/// Initializes a new instance of the AsyncSocketEventArgs class with the specified SocketTransport instance.
	/// </summary>
	/// <param name="instance">The SocketTransport instance to associate with the event arguments.</param>
	/// <param name="setEmptyBuffer"></param>
	/// <exception cref="ArgumentNullException">Thrown when the instance parameter is null.</exception>
	/// <remarks>
	/// The constructor sets up the instance and registers an I/O completion callback.
	/// </remarks>
	public AsyncSocketEventArgs(SocketTransport instance, bool setEmptyBuffer)
	{
		ArgumentNullException.ThrowIfNull(instance);
		this.Instance = instance;
		Completed += SocketTransport.IoCompletedCallback;

		if (setEmptyBuffer)
		{
			SetBuffer([], 0, 0);
		}
	}

	/// <summary>
	/// Validates if a socket operation was successful.
	/// </summary>
	/// <exception cref="SocketException">If SocketError is not SocketError.Success.</exception>
	/// <remarks>
	/// SocketError is a property that represents the error code returned by a socket operation.
	/// </remarks>
	public void Validate()
	{
		var error = SocketError;

		if (error != SocketError.Success)
		{
			throw new SocketException((Int32)error);
		}
	}

	/// <summary>
	/// Initializes a new TaskCompletionSource and assigns it to the class instance.
	/// </summary>
	/// <returns>The newly initialized TaskCompletionSource.</returns>
	public TaskCompletionSource<bool> InitializeTaskCompletionSource()
	{
		// Continuations run asynchronously so an awaiting sender does not resume inline on the
		// socket completion thread.
		var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
		// Only one pending task may exist per operation; a second call before Complete or Reset
		// throws instead of replacing the first.
		return (Interlocked.CompareExchange(ref _tcs, tcs, comparand: null) == null)
			? tcs : throw new InvalidOperationException("TaskCompletionSource is already initialized.");
	}

	/// <summary>
	/// Completes the pending task, faulting it when the socket error is not success.
	/// </summary>
	public void Complete()
	{
		// Exchange takes the task out atomically, so a second Complete call finds null and returns
		// without completing it twice.
		var tcs = Interlocked.Exchange(ref _tcs, null);
		if (tcs is null)
		{
			return;
		}

		if (SocketError != SocketError.Success)
		{
			tcs.TrySetException(new SocketException((Int32)SocketError));
		}
		else
		{
			tcs.TrySetResult(true);
		}
	}

	/// <summary>
	/// Resets the AsyncSocketEventArgs instance to its default state.
	/// This includes resetting the Buffer, UserToken, SocketError, RemoteEndPoint, and AcceptSocket properties.
	/// </summary>
	public void Reset()
	{
		// Reset clears the pending task without completing it, so any awaiter still holding it
		// stays pending.
		_tcs = null;
		UserToken = null;
		SocketError = SocketError.Success;
		RemoteEndPoint = null;
		AcceptSocket = null;
		// A null buffer detaches the memory so a pooled instance keeps no reference to the
		// previous caller's data.
		SetBuffer(null, 0, 0);
	}

	/// <summary>
	/// Gets the instance of the SocketTransport associated with the AsyncSocketEventArgs.
	/// </summary>
	public SocketTransport Instance { get; private set; }

	Object? IEventArg.UserToken { get => UserToken; set => UserToken = value; }

	void IEventArg.SetBuffer(Memory<Byte> memory) => SetBuffer(memory);
}
