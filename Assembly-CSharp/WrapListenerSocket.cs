using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Listens on one address and port and hands each accepted TcpClient to the accept handler on the
/// listener's own background thread. The constructor throws when the port cannot be bound.
/// </summary>
public class WrapListenerSocket {
	private TcpListener listener;
	private Action<object> onAccept;
	private volatile bool closed;

	public WrapListenerSocket(string ip, int port, Action<object> onAccept) {
		this.onAccept = onAccept;
		listener = new TcpListener(IPAddress.Parse(ip), port);
		listener.Start();
		Thread acceptThread = new Thread(AcceptLoop);
		acceptThread.IsBackground = true;
		acceptThread.Name = "Listener " + ip + ":" + port;
		acceptThread.Start();
	}

	private void AcceptLoop() {
		while (!closed) {
			TcpClient client;
			try {
				client = listener.AcceptTcpClient();
			}
			catch (Exception e) {
				if (!closed) SimpleThreadPool.Log("Listener stopped: " + e.Message);
				return;
			}
			try {
				onAccept(client);
			}
			catch (Exception e) {
				SimpleThreadPool.Log("Exception handling accepted connection: " + e);
			}
		}
	}

	public void Close() {
		closed = true;
		listener.Stop();
	}
}
