/*
 * Disposable TCP client contract: connect by ip and port, reconnect, disconnect, synchronous and
 * asynchronous reads and writes over byte arrays, timeouts, and a status with a StatusChanged
 * event.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Network.Tcp.Model;

namespace Sydenor.Backend.Network.Tcp
{
	public interface ITcpClient : IDisposable
	{
		event EventHandler<TcpClientStatusEventArgs> StatusChanged;

		Task ConnectAsync(string ip, int port, CancellationToken ct = default);

		void Disconnect();

		/// <summary>
		/// Takes no address, unlike ConnectAsync; Endpoint and SetNewEndpoint are the members here
		/// that hold or change one.
		/// </summary>
		Task ReconnectAsync(CancellationToken ct = default);

		IPEndPoint Endpoint { get; }
		TcpClientConnectionStatusType Status { get; }


		Task<int> WriteAsync(byte[] data, CancellationToken ct = default);

		/// <summary>
		/// The offset and count overloads work on a slice of the array, while the shorter overloads
		/// take the whole array.
		/// </summary>
		Task<int> WriteAsync(byte[] data, int offset, int count, CancellationToken ct = default);

		Task<int> ReadAsync(byte[] buffer, CancellationToken ct = default);

		Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken ct = default);

		int Write(byte[] data);

		int Write(byte[] data, int offset, int count);

		int Read(byte[] buffer);

		int Read(byte[] buffer, int offset, int count);

		bool HasData { get; }

		TimeSpan ConnectionTimeout { get; set; }

		TimeSpan ReadTimeout { get; set; }

		TimeSpan WriteTimeout { get; set; }

		bool IsConnected { get; }

		/// <summary>
		/// Together with SetDiscovered and SetNewEndpoint, lets outside code change status and
		/// endpoint; the names match the Unavailable and Discovered members of
		/// TcpClientConnectionStatusType.
		/// </summary>
		void SetUnavailableStatus();

		void SetDiscovered();

		void SetNewEndpoint(string ip, int port);
	}
}
