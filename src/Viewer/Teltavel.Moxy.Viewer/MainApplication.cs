/*
 * Starts and stops the engine with the saved port and kernel buffer size, and counts inbound
 * connections on that port.
 */
using System.Linq;
using System.Net.NetworkInformation;
using NLog;

namespace Teltavel.Moxy.Viewer
{
	public static class MainApplication
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Set by Start and matched against each connection's local port, so only the listening
		/// side of a connection counts.
		/// </summary>
		private static int port;

		public static bool IsBrowserOpened { get; set; }

		public static int UserConnectionCount
		{
			get
			{
				try
				{
					return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
						.Count(c => c.State == TcpState.Established && c.LocalEndPoint.Port == port);
				}
				catch (NetworkInformationException)
				{
					// -1 means the connection table could not be read, not that no users are
					// connected.
					return -1;
				}
			}
		}

		public static void Start()
		{
			var bufferSize = ViewerConfig.KernelBufferSize;
			ViewerEngine.Start(port = ViewerConfig.Port, bufferSize);
			logger.Info("Moxy engine started on port {0} with kernel buffer size {1}", port, bufferSize);
		}

		public static void Stop()
		{
			ViewerEngine.Stop();
			logger.Info("Moxy engine stopped");
		}
	}
}
