// Stand-in for the game server: a relay on loopback that matches players into rooms of two and passes their events on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Table = System.Collections.Generic.Dictionary<object, object>;
using Wire = ExitGames.Client.Photon.RelayWire<System.Collections.Generic.Dictionary<object, object>>;

namespace PhotonRelay
{
	/// <summary>
	/// Keeps rooms of at most two players with their properties. Join-random enters an open, visible room
	/// with a free place that has the expected properties; create makes a new room. Members hear
	/// of each other's joins and leaves, and each event's payload goes unread to the other members.
	/// </summary>
	public class RelayServer
	{
		const int MaxPlayers = 2;

		class Peer
		{
			public TcpClient Tcp;
			public Stream Stream;
			public Room Room;
			public int ActorNr;
			public string Name;
		}

		class Room
		{
			public Table Properties;
			public bool IsOpen, IsVisible;
			public int NextActorNr = 1;
			public List<Peer> Peers = new List<Peer>();
		}

		readonly List<Room> rooms = new List<Room>();
		readonly List<Peer> peers = new List<Peer>();
		TcpListener listener;

		/// <summary>
		/// Listens on 127.0.0.1; port 0 takes a free port. Returns the port.
		/// </summary>
		public int Start(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			new Thread(Accept) { IsBackground = true, Name = "RelayAccept" }.Start();
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		public void Stop()
		{
			listener.Stop();
			lock (rooms)
			{
				foreach (Peer peer in peers)
				{
					peer.Tcp.Close();
				}
			}
		}

		void Accept()
		{
			try
			{
				while (true)
				{
					TcpClient tcp = listener.AcceptTcpClient();
					tcp.NoDelay = true;
					Peer peer = new Peer { Tcp = tcp, Stream = tcp.GetStream() };
					lock (rooms)
					{
						peers.Add(peer);
					}
					new Thread(() => Serve(peer)) { IsBackground = true, Name = "RelayPeer" }.Start();
				}
			}
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
		}

		void Serve(Peer peer)
		{
			BinaryReader reader = new BinaryReader(peer.Stream);
			try
			{
				while (true)
				{
					var frame = Wire.Read(reader);
					lock (rooms)
					{
						Handle(peer, frame.Code, frame.Parameters);
					}
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
			lock (rooms)
			{
				Leave(peer);
				peers.Remove(peer);
			}
			peer.Tcp.Close();
		}

		void Handle(Peer peer, byte code, Dictionary<byte, object> p)
		{
			switch (code)
			{
			case Wire.Authenticate:
				Send(peer, Wire.Response, code, Wire.Ok, null, new Dictionary<byte, object>());
				break;

			case Wire.JoinRandomGame:
			case Wire.CreateGame:
				Leave(peer);
				Table properties = (Table)p[Wire.Properties];
				Room room = code == Wire.CreateGame
					? new Room { Properties = properties, IsOpen = (bool)p[Wire.IsOpen], IsVisible = (bool)p[Wire.IsVisible] }
					: rooms.FirstOrDefault(r => r.IsOpen && r.IsVisible && r.Peers.Count < MaxPlayers && SameProperties(r.Properties, properties));
				if (room == null)
				{
					Send(peer, Wire.Response, code, Wire.NoRandomMatchFound, "No match found", new Dictionary<byte, object>());
					break;
				}
				if (code == Wire.CreateGame)
				{
					rooms.Add(room);
				}
				peer.Room = room;
				peer.ActorNr = room.NextActorNr++;
				peer.Name = (string)p[Wire.PlayerName];
				room.Peers.Add(peer);
				Dictionary<byte, object> joined = Members(room, peer);
				joined[Wire.Properties] = room.Properties;
				Send(peer, Wire.Response, code, Wire.Ok, null, joined);
				Tell(room, peer, Wire.JoinEvent);
				break;

			case Wire.Leave:
				Leave(peer);
				Send(peer, Wire.Response, code, Wire.Ok, null, new Dictionary<byte, object>());
				break;

			case Wire.RaiseEvent:
				if (peer.Room != null)
				{
					Dictionary<byte, object> content = new Dictionary<byte, object> { { Wire.CustomEventContent, p[Wire.CustomEventContent] }, { Wire.ActorNr, peer.ActorNr } };
					foreach (Peer other in peer.Room.Peers.Where(other => other != peer))
					{
						Send(other, Wire.Event, (byte)p[Wire.Code], 0, null, content);
					}
				}
				break;
			}
		}

		static bool SameProperties(Table room, Table expected)
		{
			return expected.All(entry => room.TryGetValue(entry.Key, out object value) && Equals(entry.Value, value));
		}

		void Leave(Peer peer)
		{
			Room room = peer.Room;
			if (room != null)
			{
				room.Peers.Remove(peer);
				peer.Room = null;
				if (room.Peers.Count == 0)
				{
					rooms.Remove(room);
				}
				Tell(room, peer, Wire.LeaveEvent);
			}
		}

		/// <summary>
		/// Sends the other members the event about the peer, with the room's actor list.
		/// </summary>
		static void Tell(Room room, Peer about, byte eventCode)
		{
			foreach (Peer other in room.Peers.Where(other => other != about))
			{
				Send(other, Wire.Event, eventCode, 0, null, Members(room, about));
			}
		}

		static Dictionary<byte, object> Members(Room room, Peer about)
		{
			Table actors = new Table();
			foreach (Peer member in room.Peers)
			{
				actors[member.ActorNr] = member.Name;
			}
			return new Dictionary<byte, object> { { Wire.ActorNr, about.ActorNr }, { Wire.ActorList, actors } };
		}

		static void Send(Peer to, byte kind, byte code, short returnCode, string message, Dictionary<byte, object> parameters)
		{
			try
			{
				Wire.Write(to.Stream, kind, code, returnCode, message, parameters);
			}
			// A peer that can't be reached is cleaned up by its own thread.
			catch (IOException) { }
			catch (ObjectDisposedException) { }
		}
	}
}
