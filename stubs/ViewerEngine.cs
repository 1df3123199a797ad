// Stand-in for the Moxy desktop engine (its kernel driver and the server Moxy users connect to):
// it only listens for Moxy users on this machine.
using System.Net;
using System.Net.Sockets;

namespace Teltavel.Moxy.Viewer
{
	public static class ViewerEngine
	{
		private static TcpListener listener;

		public static void Start(int port, int bufferSize)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Server.ReceiveBufferSize = bufferSize;
			listener.Start();
		}

		public static void Stop()
			=> listener?.Stop();
	}
}
