// Stand-in for the Photon LoadBalancing client: it talks over TCP to the relay stand-in (stubs/PhotonRelay) at PHOTON_RELAY_ADDRESS, never to the host that MasterServerAddress names.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon.Lite;
using Wire = ExitGames.Client.Photon.RelayWire<ExitGames.Client.Photon.Hashtable>;

namespace ExitGames.Client.Photon.LoadBalancing
{
	public static class OperationCode
	{
		public const byte Authenticate = Wire.Authenticate, JoinRandomGame = Wire.JoinRandomGame, CreateGame = Wire.CreateGame, Leave = Wire.Leave, RaiseEvent = Wire.RaiseEvent;
	}

	public static class EventCode
	{
		public const byte Join = Wire.JoinEvent, Leave = Wire.LeaveEvent, PropertiesChanged = 253;
	}

	public static class ParameterCode
	{
		public const byte CustomEventContent = Wire.CustomEventContent, Properties = Wire.Properties, ActorNr = Wire.ActorNr, ActorList = Wire.ActorList;
	}

	public static class ErrorCode
	{
		public const int Ok = Wire.Ok, NoRandomMatchFound = Wire.NoRandomMatchFound, InvalidAuthentication = 32767;
	}

	public enum MatchmakingMode { FillRoom }

	public class Player
	{
		public int ID { get; private set; }
		public string Name { get; private set; }

		internal Player(int id, string name)
		{
			ID = id;
			Name = name;
		}
	}

	public class Room
	{
		public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
		public int PlayerCount { get { return Players.Count; } }
		public Hashtable CustomProperties { get; internal set; }

		/// <summary>
		/// The relay sends the whole actor list (actor number to name), in joining order, on every change.
		/// </summary>
		internal void SetPlayers(Hashtable actors)
		{
			Players.Clear();
			foreach (KeyValuePair<object, object> actor in actors)
			{
				Players[(int)actor.Key] = new Player((int)actor.Key, (string)actor.Value);
			}
		}
	}

	/// <summary>
	/// The relay is master and game server in one: it keeps rooms of two and names them itself, so
	/// GameServerAddress stays null and the room name, player limit, matchmaking mode and lobby list are
	/// not sent.
	/// </summary>
	public class LoadBalancingClient
	{
		public LoadBalancingPeer loadBalancingPeer;
		public string MasterServerAddress { get; set; }
		public string AppId { get; set; }
		public string AppVersion { get; set; }
		public string PlayerName { get; set; }
		public string GameServerAddress { get; protected set; }
		public Room CurrentRoom { get; private set; }
		public Player LocalPlayer { get; private set; }

		public LoadBalancingClient()
		{
			loadBalancingPeer = new LoadBalancingPeer(this);
		}

		public bool Connect()
		{
			MasterServerAddress = Environment.GetEnvironmentVariable("PHOTON_RELAY_ADDRESS") ?? "127.0.0.1:5055";
			return loadBalancingPeer.Connect(MasterServerAddress) && loadBalancingPeer.Send(OperationCode.Authenticate, new Dictionary<byte, object>());
		}

		public void Disconnect()
		{
			loadBalancingPeer.Disconnect();
		}

		public void Service()
		{
			loadBalancingPeer.Service();
		}

		public bool OpJoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchmakingMode)
		{
			return loadBalancingPeer.Send(OperationCode.JoinRandomGame, new Dictionary<byte, object> {
				{ ParameterCode.Properties, expectedCustomRoomProperties ?? new Hashtable() }, { Wire.PlayerName, PlayerName } });
		}

		public bool OpCreateRoom(string roomName, bool isVisible, bool isOpen, byte maxPlayers, Hashtable customRoomProperties, string[] propsListedInLobby)
		{
			bool sent = loadBalancingPeer.Send(OperationCode.CreateGame, new Dictionary<byte, object> {
				{ ParameterCode.Properties, customRoomProperties ?? new Hashtable() }, { Wire.PlayerName, PlayerName }, { Wire.IsVisible, isVisible }, { Wire.IsOpen, isOpen } });
			// The room being made is current, still empty, from the request on, so that a waiting host does not take it for lost.
			if (sent)
			{
				CurrentRoom = new Room { CustomProperties = customRoomProperties };
			}
			return sent;
		}

		public bool OpLeaveRoom()
		{
			return loadBalancingPeer.Send(OperationCode.Leave, new Dictionary<byte, object>());
		}

		public virtual void OnOperationResponse(OperationResponse operationResponse)
		{
			Dictionary<byte, object> parameters = operationResponse.Parameters;
			if (operationResponse.OperationCode == OperationCode.Leave
			 || (operationResponse.OperationCode == OperationCode.CreateGame && operationResponse.ReturnCode != ErrorCode.Ok))
			{
				CurrentRoom = null;
			}
			else if (operationResponse.ReturnCode == ErrorCode.Ok
			 && (operationResponse.OperationCode == OperationCode.CreateGame || operationResponse.OperationCode == OperationCode.JoinRandomGame))
			{
				Room room = new Room { CustomProperties = (Hashtable)parameters[ParameterCode.Properties] };
				room.SetPlayers((Hashtable)parameters[ParameterCode.ActorList]);
				LocalPlayer = room.Players[(int)parameters[ParameterCode.ActorNr]];
				CurrentRoom = room;
			}
		}

		public virtual void OnEvent(EventData photonEvent)
		{
			if ((photonEvent.Code == EventCode.Join || photonEvent.Code == EventCode.Leave) && CurrentRoom != null)
			{
				CurrentRoom.SetPlayers((Hashtable)photonEvent.Parameters[ParameterCode.ActorList]);
			}
		}

		public virtual void OnStatusChanged(StatusCode statusCode)
		{
			if (statusCode != StatusCode.Connect)
			{
				CurrentRoom = null;
			}
		}
	}

	/// <summary>
	/// The connection to the relay. Frames are read on a background thread and reach the client's
	/// callbacks only inside Service(), on the thread that calls it.
	/// </summary>
	public class LoadBalancingPeer
	{
		readonly LoadBalancingClient client;
		readonly ConcurrentQueue<object> received = new ConcurrentQueue<object>();
		readonly Queue<long> requestTimes = new Queue<long>();
		readonly object sync = new object();
		Stream connection;

		/// <summary>
		/// Milliseconds from the last answered request to its response.
		/// </summary>
		public int RoundTripTime { get; private set; }

		internal LoadBalancingPeer(LoadBalancingClient client)
		{
			this.client = client;
		}

		internal bool Connect(string address)
		{
			int colon = address.LastIndexOf(':');
			Stream opened;
			lock (sync)
			{
				if (connection != null)
				{
					return false;
				}
				try
				{
					connection = new TcpClient(address.Substring(0, colon), int.Parse(address.Substring(colon + 1))) { NoDelay = true }.GetStream();
				}
				catch (SocketException)
				{
					received.Enqueue(StatusCode.ExceptionOnConnect);
					return false;
				}
				requestTimes.Clear();
				opened = connection;
			}
			received.Enqueue(StatusCode.Connect);
			new Thread(() => Receive(opened)) { IsBackground = true, Name = "PhotonReceive" }.Start();
			return true;
		}

		internal void Disconnect()
		{
			Stream open;
			lock (sync)
			{
				open = connection;
				connection = null;
			}
			if (open != null)
			{
				open.Close();
				received.Enqueue(StatusCode.Disconnect);
			}
		}

		internal bool Send(byte operationCode, Dictionary<byte, object> parameters)
		{
			Stream open;
			lock (sync)
			{
				open = connection;
				if (open == null)
				{
					return false;
				}
				if (operationCode != OperationCode.RaiseEvent)
				{
					requestTimes.Enqueue(Stopwatch.GetTimestamp());
				}
			}
			try
			{
				Wire.Write(open, Wire.Request, operationCode, 0, null, parameters);
				return true;
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
			received.Enqueue(StatusCode.SendError);
			return false;
		}

		internal void Service()
		{
			object item;
			while (received.TryDequeue(out item))
			{
				if (item is StatusCode)
				{
					client.OnStatusChanged((StatusCode)item);
				}
				else if (item is OperationResponse)
				{
					client.OnOperationResponse((OperationResponse)item);
				}
				else
				{
					client.OnEvent((EventData)item);
				}
			}
		}

		/// <summary>
		/// Every frame goes reliably over TCP to the other player in the room, so the channel, caching,
		/// targets and interest group have no effect.
		/// </summary>
		public bool OpRaiseEvent(byte eventCode, bool sendReliable, object customEventContent, byte channelId, EventCaching cache, int[] targetActors, ReceiverGroup receivers, byte interestGroup)
		{
			return Send(OperationCode.RaiseEvent, new Dictionary<byte, object> { { Wire.Code, eventCode }, { ParameterCode.CustomEventContent, customEventContent } });
		}

		void Receive(Stream opened)
		{
			BinaryReader reader = new BinaryReader(opened);
			try
			{
				while (true)
				{
					var frame = Wire.Read(reader);
					if (frame.Kind == Wire.Response)
					{
						lock (sync)
						{
							if (requestTimes.Count > 0)
							{
								RoundTripTime = (int)Stopwatch.GetElapsedTime(requestTimes.Dequeue()).TotalMilliseconds;
							}
						}
						received.Enqueue(new OperationResponse { OperationCode = frame.Code, ReturnCode = frame.ReturnCode, DebugMessage = frame.Message, Parameters = frame.Parameters });
					}
					else
					{
						received.Enqueue(new EventData { Code = frame.Code, Parameters = frame.Parameters });
					}
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
			lock (sync)
			{
				// A connection lost while still in use is an error; one closed by Disconnect is not.
				if (connection == opened)
				{
					connection = null;
					received.Enqueue(StatusCode.Exception);
				}
			}
		}
	}
}
