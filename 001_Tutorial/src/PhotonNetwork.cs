/*
 * Implements the game's network layer over Photon: login, two-player matchmaking, and sending and
 * receiving game messages. Matchmaking first asks for a random open room with matching properties
 * and creates one when none is found. The creator becomes host and waits in Update until the room
 * holds two players, while a joiner is done as soon as its join succeeds. The client is normally
 * serviced from Update, but while a scene loads a background thread services it and queues
 * incoming messages, which are handled on the main thread once loading ends.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System;
using System.Net.Sockets;
using ExitGames.Client.Photon.LoadBalancing;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Lite;

public class PhotonNetwork : NetworkBase
{
	/// <summary>
	/// Half the round-trip time, in seconds: a 120 ms round trip gives 0.06.
	/// </summary>
	public override float Ping	{
		get		{			
			return client == null ? 0f : ((float)client.loadBalancingPeer.RoundTripTime / 1000f) * 0.5f;
		}
	}
	
	private PhotonClient client;
	private Action<bool, string> opponentJoinedHandler;
	private Thread networkThread;
	private bool isNetworkInBackground;
	/// <summary>
	/// Holds messages received while the background thread services the client; Update handles them
	/// after the thread has been stopped.
	/// </summary>
	private List<NetworkMessage> pendingMessages = new List<NetworkMessage>();
	private bool servicePendingMessages;
	private readonly string[] lobbyVisibleProps = { "ScenarioId", "PlayerSkillLevel", "PlayerStyle" };
	
	public override void HandleSceneLoading(bool isLoading)
	{
		if (isLoading)
		{
			if (!isNetworkInBackground)
			{
				isNetworkInBackground = true;
				if (client != null)
				{
					// Services the client every 50 ms until the flag is cleared.
					networkThread = new Thread(() => {
						while (isNetworkInBackground)
						{
							Thread.Sleep(50);
							if (client != null)
							{
								client.Service();
							}
						}
					})
						{ Name = "PhotonNetworkBkg", IsBackground = true };
					networkThread.Start();
				}
			}
		}
		else
		{
			if (isNetworkInBackground)
			{
				UnityEngine.Debug.Log("Network back in fg");
				isNetworkInBackground = false;
				if (networkThread != null)
				{
					// Waits up to two seconds for the loop to see the cleared flag. The queue is
					// marked for draining only when a thread had been running.
					networkThread.Join(2000);
					networkThread = null;
					servicePendingMessages = true;
				}
			}
		}
	}

	void Update()
	{
		if (client != null)
		{
			// Keeps the client from being serviced from two threads while the background loop
			// runs.
			if (networkThread == null)
			{
				client.Service();
			}
			if (servicePendingMessages)
			{
				foreach (NetworkMessage msg in pendingMessages)
				{
					HandleMessage(msg);
				}
				pendingMessages.Clear();
				servicePendingMessages = false;
			}
            // Set only while a host waits for an opponent: a lost room fails the match, and a
            // second player completes it.
            if (opponentJoinedHandler != null)
			{
				if (client.CurrentRoom == null)
				{
					opponentJoinedHandler(false, "Failed to find a match. Please try again");
					opponentJoinedHandler = null;
				}
				else if (client.CurrentRoom.PlayerCount == 2)
				{
					LoadPlayers();
					opponentJoinedHandler(true, string.Empty);
					opponentJoinedHandler = null;
				}
			}
		}
	}
	
	override public void Init()
	{
		CustomTypes.Register();
	}
	
	override public void Login(string username, string password, Action<bool, string> resultHandler)
	{
		if (client == null)
		{
			// Created once and reused across logins, keeping its handlers.
			client = new PhotonClient();
			client.MessageHandler = delegate(byte[] payload) {
				NetworkMessage msg = FromDotNetBytes(payload);
				// Queued while the background thread runs, so the message is handled on the main
				// thread.
				if (networkThread == null)
				{
					HandleMessage(msg);
				}
				else
				{
					pendingMessages.Add(msg);
				}
			};
			client.ErrorHandler = delegate(string errorMsg) {
				RaiseError("Network Error", "Please try again later. The error was: " + errorMsg);
			};
		}
		client.PlayerName = username;
		client.Connect();
		// Reports success as soon as Connect is called, before any connection is established.
		if (resultHandler != null)
		{
			resultHandler(true, string.Empty);
		}
	}
	
	override public void Disconnect(Action onComplete)
	{
		UnityEngine.Debug.Log("Photon Network Disconnect");
		if (client != null)
		{
			client.Disconnect();
		}
		if (onComplete != null)
		{
			onComplete();
		}
	}
	
	void OnDestroy()
	{
		Debug.Log("Shutting down network");
		if (client != null)
		{
			client.Disconnect();
		}
	}
	
	override public void PostAsyncOrders(AllTurnOrdersMessage allMsg)
	{
	}

	#region ILobby implementation
	
	/// <summary>
	/// Builds the properties used both to filter random joins and to label created rooms; the keys
	/// match lobbyVisibleProps so the lobby can compare them.
	/// </summary>
	Hashtable BuildRoomProps(int scenarioId, PlayerSkillLevel skillLevel, PlayerStyle style, int forceIndex)
	{
		Hashtable props = new Hashtable();
		// Any scenario looks for a room on every scenario.
		if (scenarioId != (int)ScenarioManager.ScenarioId.Any)
		{
			props.Add("ScenarioId", scenarioId);
		}
		props.Add("PlayerSkillLevel", skillLevel);
		props.Add("PlayerStyle", style);
		return props;
	}

	public override void CreateMatch(int scenarioId, PlayerSkillLevel skillLevel, PlayerStyle style, int forceIndex, Action<bool, string> handler)		
	{		
		opponentJoinedHandler = null;		
		// Called for the join response, for later Join events and for a create response. A false
		// result means no room was found, so one is created.
		client.JoinRoomHandler = (joined) => {	
			UnityEngine.Debug.Log("client.JoinRoomHandler");
			if (joined)
			{
				UnityEngine.Debug.Log("Joined");
				// A host's match is completed once, in Update.
				if (opponentJoinedHandler == null && LoadPlayers())					
				{					
					handler(true, string.Empty);					
				}
			}
			else
			{
				UnityEngine.Debug.Log("Not Joined (not found)");
				CreateRoom(scenarioId, skillLevel, style, forceIndex, handler);
			}
		};
		// Cleared here and set again only when this client creates the room.
		Globals.Instance.IsHost = false;
		// Asks for a random room with the same properties and at most two players; if the request
		// can't be sent, a room is created at once.
		if (!client.OpJoinRandomRoom(BuildRoomProps(scenarioId, skillLevel, style, forceIndex), 2, MatchmakingMode.FillRoom))
		{
			CreateRoom(scenarioId, skillLevel, style, forceIndex, handler);
		}		
	}

	void CreateRoom(int scenarioId, PlayerSkillLevel skillLevel, PlayerStyle style, int forceIndex, Action<bool, string> handler)
	{	
		UnityEngine.Debug.Log("Creating room");
		// A room is made on one scenario: for Any, the host picks one it may play.
		if (scenarioId == (int)ScenarioManager.ScenarioId.Any)
		{
			do
			{
				scenarioId = (int)SplashGUIGlobals.Instance.ScenarioManager.RandomScenarioId;
			} while (!ScenarioManager.IsLicensed((ScenarioManager.ScenarioId)scenarioId));
		}
		// Creates an unnamed, visible, open room for two players. Only on success does this client
		// become host and wait for the opponent in Update.
		if (!client.OpCreateRoom(string.Empty, true, true, 2 ,BuildRoomProps(scenarioId, skillLevel, style, forceIndex), lobbyVisibleProps))
		{
			RaiseError("Network Error", LocalizationManager.Instance.GetString("CantConnect"));
		}
		else
		{
			Globals.Instance.IsHost = true;
			opponentJoinedHandler = handler;
		}	
	}
	
	bool LoadPlayers()
	{
		bool connected = false;
		
		// Players are rebuilt from the room only when both are present. The local player is found
		// by comparing player ids. Both play the room's scenario.
		if (client.CurrentRoom != null && client.CurrentRoom.PlayerCount == 2)
		{
			// Rooms made by CreateRoom always hold ScenarioId, since Any is replaced before the
			// properties are built.
			Globals.Instance.SelectedScenarioId = (ScenarioManager.ScenarioId)(int)client.CurrentRoom.CustomProperties["ScenarioId"];
			Globals.Instance.ClearPlayers();
			foreach (KeyValuePair<int, ExitGames.Client.Photon.LoadBalancing.Player> photonPlayer in client.CurrentRoom.Players)
			{
				CmPlayer player = new CmPlayer(photonPlayer.Value.Name);
				player.IsAI = false;
				player.IsConnected = true;
				player.NativeId = photonPlayer.Value.ID.ToString();
				player.IsLocal = photonPlayer.Value.ID == client.LocalPlayer.ID;
				Globals.Instance.AddPlayer(player);
				UnityEngine.Debug.Log("Added player " + player);
			}
			connected = true;
		}
		else if (client.CurrentRoom != null)
		{
			UnityEngine.Debug.Log("Room has " + client.CurrentRoom.PlayerCount + " players");
		}
		return connected;
	}
	
	public override void CancelMatch()
	{
		// Only a host still waiting for an opponent leaves the room; a completed or joined match
		// is not affected.
		if (opponentJoinedHandler != null && client != null && client.CurrentRoom != null)
		{
			client.OpLeaveRoom();
			opponentJoinedHandler = null;
		}
	}
	#endregion
	
	override public void Register(string nickname, string password, string email, Action<bool, string> resultHandler)
	{
		// Succeeds at once without contacting any server.
		resultHandler(true, string.Empty);
	}

    void OnDisable()
    {
        base.BaseOnDisable();
    }

	public override void SendMessage(NetworkMessage msg)
	{
		byte[] payloadBytes = ToDotNetBytes(msg);
		// The message type becomes the event code. Guaranteed messages go reliably on channel 1
		// and others unreliably on channel 0; events are not cached and go only to the other
		// players.
		client.loadBalancingPeer.OpRaiseEvent((byte)msg.MessageType, msg.IsGuaranteed, (object)payloadBytes, msg.IsGuaranteed ? (byte)1 : (byte)0, EventCaching.DoNotCache, (int[])null, ReceiverGroup.Others, (byte)0);
	}
}
