/*
 * Wraps a TcpClient with a connection status machine whose changes are made under one lock and
 * announced through StatusChanged. ConnectAsync proceeds only from Disconnected or Available,
 * bounds the connect with ConnectionTimeout via WaitExtension, and resets to Disconnected on
 * failure. Async reads and writes validate arguments, then cancel on the caller's token or after
 * ReadTimeout or WriteTimeout; the sync forms rely on the socket timeouts set at connect time. An
 * IOException during I/O disconnects and is rethrown as TcpClientLostConnectionException.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Network.Tcp.Model;
using PeldaRia.Logging;
using PeldaRia.Utils.Threading;

namespace Sydenor.Backend.Network.Tcp.Basic
{
	public class BasicTcpClient : ITcpClient
	{
		private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
		private static bool Debug => Log.IsDebugEnabled;
		
		/// <summary>
		/// Guards status; SetStatus raises StatusChanged while holding it, so handlers run inside
		/// the lock on the thread that changed the status.
		/// </summary>
		private readonly object statusLock = new object();
		private TcpClient client;
		
		/// <summary>
		/// The default connection timeout.
		/// </summary>
		public static readonly TimeSpan DefaultConnectionTimeout = TimeSpan.FromSeconds(3);
		
		/// <summary>
		/// The default read/write timeout.
		/// </summary>
		public static readonly TimeSpan DefaultReadWriteTimeout = TimeSpan.FromSeconds(2);
		
		public async Task ConnectAsync(string ip, int port, CancellationToken ct = default)
		{
			// IPAddress.Parse runs before the try, so a bad address throws without touching the
			// status.
			var endpoint = new IPEndPoint(IPAddress.Parse(ip), port);
			try
			{
				// Returns silently unless the status was Disconnected or Available; for example, a
				// second call while Connecting or Connected does nothing.
				if (!SetAndCheckStatus(TcpClientConnectionStatusType.Connecting))
				{
					return;
				}
			
				// Socket timeouts are copied only here, so changing ReadTimeout or WriteTimeout
				// later affects the async token timeouts but not sync Read and Write; 2 s becomes
				// 2000 ms.
				client = new TcpClient(endpoint.Address.AddressFamily)
				{
					SendTimeout = (int)WriteTimeout.TotalMilliseconds,
					ReceiveTimeout = (int)ReadTimeout.TotalMilliseconds
				};
				// Stored before connecting so ReconnectAsync can retry the same address even after
				// a failed attempt.
				Endpoint = endpoint;
				await client.ConnectAsync(endpoint.Address, endpoint.Port)
					.WaitAsync(ConnectionTimeout, "Connection timeout", ct)
					.ConfigureAwait(false);
				
				// The non-generic WaitAsync turns a failed connect into a normal completion, so a
				// refused connection is caught here rather than by the await.
				if (!client.Connected)
				{
					throw new InvalidOperationException("Client is not connected");
				}
				SetStatus(TcpClientConnectionStatusType.Connected);
			} 
			catch (Exception e)
			{
				// Any failure, timeout included, closes and drops the half-made client and returns
				// to Disconnected so a later ConnectAsync may start again.
				Log.Error(e, "Connection failed. Reason: {Message}", e.Message);
				client?.Close();
				client = null;
				SetStatus(TcpClientConnectionStatusType.Disconnected);
				throw; // rethrow to the caller
			}
		}
		
		public void Disconnect()
		{
			try
			{
				// Only a Connected client is closed; from any other status the method returns at
				// once and the client field is kept, since the reset below is skipped.
				if (!SetAndCheckStatus(TcpClientConnectionStatusType.Disconnecting))
				{
					return;
				}
			
				client?.Close();
				SetStatus(TcpClientConnectionStatusType.Disconnected);
			}
			catch (Exception e)
			{
				// Even a failed close ends in Disconnected, and the client is dropped below.
				Log.Error(e, "Disconnect failed");
				SetStatus(TcpClientConnectionStatusType.Disconnected);
			}
			
			client = null;
		}
		
		public Task ReconnectAsync(CancellationToken ct = default)
		{
			if (Endpoint == null)
			{
				throw new InvalidOperationException("Endpoint is not set");
			}
			// From Connected this goes Disconnecting, Disconnected, then Connecting; from
			// Unavailable or Discovered the connect step returns without connecting, as neither is
			// Disconnected or Available.
			Disconnect();
			return ConnectAsync(Endpoint.Address.ToString(), Endpoint.Port, ct);
		}
		
		public IPEndPoint Endpoint { get; private set; }
		
		public TcpClientConnectionStatusType Status
		{
			get
			{
				lock (statusLock)
				{
					return status;
				}
			}
		}
		
		public Task<int> WriteAsync(byte[] data, CancellationToken ct = default)
		{
			return WriteAsync(data, 0, data.Length, ct);
		}
		
		public virtual async Task<int> WriteAsync(byte[] data, int offset, int count, CancellationToken ct = default)
		{
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}
			if (offset < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(offset), "Offset cannot be negative");
			}
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(count), "Count cannot be negative");
			}
			if (offset + count > data.Length)
			{
				throw new ArgumentException("Offset and count exceed the data array length");
			}
			Log.Debug("Try to write {Count} bytes to stream", count);
			try
			{
				// Inside the try so the not-connected error passes through the handler, which logs
				// it before the rethrow.
				if (!IsConnected)
				{
					throw new InvalidOperationException("Client is not connected");
				}
				
				var stream = client.GetStream();
				if (!stream.CanWrite)
				{
					throw new InvalidOperationException("Stream is not writable");
				}
				
				// The linked source ends the I/O on the caller's token or after WriteTimeout;
				// write and flush share that one budget, 2 s by default.
				using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
				timeoutCts.CancelAfter(WriteTimeout);
				
				await stream.WriteAsync(data, offset, count, timeoutCts.Token).ConfigureAwait(false);
				await stream.FlushAsync(timeoutCts.Token).ConfigureAwait(false);
				
				Log.Debug("Data was written to the stream [count: {Count}]", count);
				// Returns the requested count, since the whole range was written and flushed.
				return count;
			}
			catch (Exception e)
			{
				ReadWriteExceptionHandler(e, "Write");
				throw; // rethrow to the caller
			}
		}
		
		/// <summary>
		/// An IOException is treated as a lost link: the client is disconnected and a
		/// TcpClientLostConnectionException replaces the original, so the caller's rethrow is never
		/// reached. An InvalidOperationException is only logged, and other exceptions pass
		/// unlogged; both are then rethrown by the caller.
		/// </summary>
		private void ReadWriteExceptionHandler(Exception e, string operationName)
		{
			if (e is IOException ioEx)
			{
				Log.Error(ioEx, "{OperationName} failed, connection lost", operationName);
				Disconnect();
				throw new TcpClientLostConnectionException($"{operationName} failed, connection lost", ioEx);
			}
			if (e is InvalidOperationException ioExInvalid)
			{
				Log.Error(ioExInvalid, "{OperationName} is not possible for now", operationName);
			}
		}
		
		public Task<int> ReadAsync(byte[] buffer, CancellationToken ct = default)
		{
			return ReadAsync(buffer, 0, buffer.Length, ct);
		}
		
		public virtual async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken ct = default)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException(nameof(buffer));
			}
			if (offset < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(offset), "Offset cannot be negative");
			}
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(count), "Count cannot be negative");
			}
			if (offset + count > buffer.Length)
			{
				throw new ArgumentException("Offset and count exceed the buffer array length");
			}
			if (Debug)
			{
				Log.Debug("Try to read {Count} bytes from stream", count);
			}
			try
			{
				if (!IsConnected)
				{
					throw new InvalidOperationException("Client is not connected");
				}
				
				var stream = client.GetStream();
				if (!stream.CanRead)
				{
					throw new InvalidOperationException("Stream is not readable");
				}
				
				using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
				timeoutCts.CancelAfter(ReadTimeout);
				
				// May return fewer bytes than count, and 0 when the peer has closed the stream;
				// the value is passed on as is.
				var read = await stream.ReadAsync(buffer, offset, count, timeoutCts.Token).ConfigureAwait(false);
				if (Debug)
				{
					Log.Debug("Data was read from the stream [count: {Count}]", read);
				}
				return read;
			}
			catch (Exception e)
			{
				ReadWriteExceptionHandler(e, "Read");
				throw; // rethrow to the caller
			}
		}
		
		public int Write(byte[] data)
		{
			return Write(data, 0, data.Length);
		}
		
		public virtual int Write(byte[] data, int offset, int count)
		{
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}
			if (offset < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(offset), "Offset cannot be negative");
			}
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(count), "Count cannot be negative");
			}
			if (offset + count > data.Length)
			{
				throw new ArgumentException("Offset and count exceed the data array length");
			}
			if (Debug)
			{
				Log.Debug("Try to write {Count} bytes to stream", count);
			}
			try
			{
				if (!IsConnected)
				{
					throw new InvalidOperationException("Client is not connected");
				}
				
				var stream = client.GetStream();
				if (!stream.CanWrite)
				{
					throw new InvalidOperationException("Stream is not writable");
				}
				
				// Bounded only by the socket SendTimeout; when it expires the stream raises an
				// IOException, which the handler treats as a lost connection.
				stream.Write(data, offset, count);
				stream.Flush();
				
				Log.Debug("Data was written to the stream [count: {Count}]", count);
				return count;
			}
			catch (Exception e)
			{
				ReadWriteExceptionHandler(e, "Write");
				throw; // rethrow to the caller
			}
		}

		public int Read(byte[] buffer)
		{
			return Read(buffer, 0, buffer.Length);
		}

		public virtual int Read(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException(nameof(buffer));
			}
			if (offset < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(offset), "Offset cannot be negative");
			}
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(count), "Count cannot be negative");
			}
			if (offset + count > buffer.Length)
			{
				throw new ArgumentException("Offset and count exceed the buffer array length");
			}
			Log.Debug("Try to read {Count} bytes from stream", count);
			try
			{
				if (!IsConnected)
				{
					throw new InvalidOperationException("Client is not connected");
				}
				
				var stream = client.GetStream();
				if (!stream.CanRead)
				{
					throw new InvalidOperationException("Stream is not readable");
				}
				
				var read = stream.Read(buffer, offset, count);
				Log.Debug("Data was read from the stream [count: {Count}]", read);
				return read;
			}
			catch (Exception e)
			{
				ReadWriteExceptionHandler(e, "Read");
				throw; // rethrow to the caller
			}
		}

		/// <summary>
		/// Bytes already received and waiting; false when there is no client.
		/// </summary>
		public bool HasData => (client?.Available ?? 0) > 0;


		public bool IsConnected
		{
			get
			{
				lock (statusLock)
				{
					return status == TcpClientConnectionStatusType.Connected;
				}
			}
		}

		/// <summary>
		/// Set directly, bypassing the transition rules in SetAndCheckStatus.
		/// </summary>
		public void SetUnavailableStatus()
		{
			SetStatus(TcpClientConnectionStatusType.Unavailable);
		}
		
		public void SetDiscovered()
		{
			SetStatus(TcpClientConnectionStatusType.Discovered);
		}
		
		public void SetNewEndpoint(string ip, int port)
		{
			Endpoint = new IPEndPoint(IPAddress.Parse(ip), port);
			// Marks Available whatever the current status is, and does not close an existing
			// client.
			SetStatus(TcpClientConnectionStatusType.Available);
		}
		
		public void Dispose()
		{
			Disconnect();
		}
		
		public event EventHandler<TcpClientStatusEventArgs> StatusChanged;
		
		private TcpClientConnectionStatusType status;
		
		/// <summary>
		/// Allowed transitions are Disconnected or Available to Connecting, Connected to
		/// Disconnecting, and Disconnected to Available; repeating the current status or any other
		/// pair returns false with no change.
		/// </summary>
		private bool SetAndCheckStatus(TcpClientConnectionStatusType newStatus)
		{
			lock (statusLock)
			{
				if (newStatus == status)
				{
					return false;
				}

				switch (newStatus)
				{
					case TcpClientConnectionStatusType.Connecting when 
						status is TcpClientConnectionStatusType.Disconnected or TcpClientConnectionStatusType.Available:
						SetStatus(newStatus);
						return true;
					case TcpClientConnectionStatusType.Disconnecting when status == TcpClientConnectionStatusType.Connected:
						SetStatus(newStatus);
						return true;
					case TcpClientConnectionStatusType.Available when status == TcpClientConnectionStatusType.Disconnected:
						SetStatus(newStatus);
						return true;
					default:
						return false;
				}
			}
		}
		
		private void SetStatus(TcpClientConnectionStatusType newStatus)
		{
			lock (statusLock)
			{
				// An unchanged status raises no event.
				if (status == newStatus)
				{
					return;
				}
				var oldStatus = status;
				status = newStatus;
				
				OnStatusChanged(oldStatus, status);
			}
		}
		
		private void OnStatusChanged(TcpClientConnectionStatusType oldStatus, TcpClientConnectionStatusType newStatus)
		{
			StatusChanged?.Invoke(this, new TcpClientStatusEventArgs(new TcpClientStatusChange(oldStatus, newStatus)));
		}
		
		/// <summary>
		/// The connection timeout limit. This value is used to break long waiting for TCP connection.
		/// </summary>
		public TimeSpan ConnectionTimeout { get; set; } = DefaultConnectionTimeout;
		
		/// <summary>
		/// The read timeout limit. This value is used as the client receive timeout and to break long lasting read operation.
		/// </summary>
		public TimeSpan ReadTimeout { get; set; } = DefaultReadWriteTimeout;
		
		/// <summary>
		/// The write timeout limit. This value is used as the client send timeout and to break long lasting write operation.
		/// </summary>
		public TimeSpan WriteTimeout { get; set; } = DefaultReadWriteTimeout;
	}
	internal static class WaitExtension
	{
		/// <summary>
		/// Races the work against a delay. If the work finishes first, the delay is cancelled and
		/// awaiting the work returns its result or rethrows its exception. Otherwise a
		/// TimeoutException is thrown while the work keeps running, since nothing cancels it;
		/// cancelling ct ends the delay early and also ends in TimeoutException.
		/// </summary>
		internal static async Task<T> WaitAsync<T>(this Task<T> workingTask,
			TimeSpan timeout,
			string timeoutMessage, CancellationToken ct)
		{
			using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
			var timeoutTask = Task.Delay(timeout, cts.Token);
			await Task.WhenAny(workingTask, timeoutTask).ConfigureAwait(false);

			if (workingTask.IsCompleted)
			{
				cts.Cancel();
				timeoutTask.AsyncCall(null, null);
				return await workingTask.ConfigureAwait(true);
			}

			workingTask.AsyncCall(null, null);
			cts.Cancel();
			throw new TimeoutException(timeoutMessage);
		}

		internal static async Task WaitAsync(this Task workingTask,
			TimeSpan timeout,
			string timeoutMessage, CancellationToken ct)
		{
			// use closure to capture the workingTask and run as Task<T>
			await new Func<Task<bool>>(async () =>
			{
				// Exceptions are swallowed into false, so the wrapped wait never fails because of
				// the work itself; only a timeout, or a cancellation reported as one, reaches the
				// caller.
				try
				{
					await workingTask;
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			})().WaitAsync(timeout, timeoutMessage, ct);
		}
	}
}
