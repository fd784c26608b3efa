// Stand-in for the game server's start: runs the relay on loopback until the process is stopped.
using System;
using System.Threading;

namespace PhotonRelay
{
	static class Program
	{
		/// <summary>
		/// The port comes from the argument or PHOTON_RELAY_ADDRESS ("host:port" or a bare port), default 5055.
		/// </summary>
		static void Main(string[] args)
		{
			string address = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("PHOTON_RELAY_ADDRESS") ?? "127.0.0.1:5055";
			int port = new RelayServer().Start(int.Parse(address.Substring(address.LastIndexOf(':') + 1)));
			Console.WriteLine("Relay listening on 127.0.0.1:" + port);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
