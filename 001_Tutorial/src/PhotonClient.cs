/*
 * Extends the Photon load-balancing client so its callbacks feed three delegates set by the owner.
 * JoinRoomHandler receives the outcome of creating or joining a room, MessageHandler receives the
 * byte payload of each game event, and ErrorHandler receives send and connection failures. Each
 * override calls the base first, so room and server state are updated before it is read.
 * MessageHandler and ErrorHandler are called as set, so the owner assigns them before connecting.
 */
using UnityEngine;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using System;

public class PhotonClient : LoadBalancingClient
{
	public Action<bool> JoinRoomHandler { get; set; }
	public Action<byte[]> MessageHandler { get; set; }
	public Action<string> ErrorHandler { get; set; }
	
	public PhotonClient()
	{
		this.MasterServerAddress = "app-us.exitgamescloud.com:5055";
		this.AppId = "YOUR_PHOTON_APP_ID";
		this.AppVersion = "1.0";
	}
	
	override public void OnOperationResponse(OperationResponse operationResponse)
	{
		base.OnOperationResponse(operationResponse);
		
		switch (operationResponse.OperationCode)
		{
		case OperationCode.Authenticate:
			if (operationResponse.ReturnCode == ErrorCode.InvalidAuthentication)
			{
				UnityEngine.Debug.LogError(string.Format("Authentication failed: {0}", operationResponse.ToStringFull()));
			}
			
			// The negative return codes -1 and -2 are logged as network errors rather than
			// authentication failures.
			if (operationResponse.ReturnCode == -2
			 || operationResponse.ReturnCode == -1)
			{
				UnityEngine.Debug.LogError("Network error: " + operationResponse.ToStringFull());
			}
			break;
			
		case OperationCode.CreateGame:
			// Warns when the master server points this client at a loopback game server address.
			if (!string.IsNullOrEmpty(this.GameServerAddress) && this.GameServerAddress.StartsWith("127.0.0.1"))
			{
				UnityEngine.Debug.LogError(string.Format("The master forwarded you to a gameserver with address: {0}. That address points to 'this computer' anywhere. This might be a configuration error in the game server.", this.GameServerAddress));
			}
			// A failed create reports false, which PhotonNetwork.CreateMatch answers by creating a
			// room.
			JoinRoomHandler(operationResponse.ReturnCode == ErrorCode.Ok);
			break;
			
		case OperationCode.JoinRandomGame:
			if (!string.IsNullOrEmpty(this.GameServerAddress) && this.GameServerAddress.StartsWith("127.0.0.1"))
			{
				UnityEngine.Debug.LogError(string.Format("The master forwarded you to a gameserver with address: {0}. That address points to 'this computer' anywhere. This might be a configuration error in the game server.", this.GameServerAddress));
			}
			if (operationResponse.ReturnCode != ErrorCode.Ok)
			{
				UnityEngine.Debug.Log("Didn't find a matching room");
			}
			JoinRoomHandler(operationResponse.ReturnCode == ErrorCode.Ok);
			break;
		}
	}
	
	override public void OnEvent(EventData photonEvent)
	{
		base.OnEvent(photonEvent);
		
		byte code = photonEvent.Code;
		
		// first handle the normal events
		if (code < 100)
		{
			// Codes below 100 carry a game message whose content is the byte array sent by
			// PhotonNetwork.SendMessage; for example, a message type of 5 arrives here as code 5.
			MessageHandler(photonEvent.Parameters[ParameterCode.CustomEventContent] as byte[]);
		}
		
		// and then the reserved events
		switch (code)
		{
		case EventCode.PropertiesChanged:
			Hashtable roomProperties = photonEvent.Parameters[ParameterCode.Properties] as Hashtable;
			UnityEngine.Debug.Log("Got ParameterCode.Properties: " + (roomProperties["data"] as string));
			break;
			
		// Any join in the current room, including the opponent's, reports success.
		case EventCode.Join:
			if (JoinRoomHandler != null)
			{
				JoinRoomHandler(true);
			}
			break;
			
		case EventCode.Leave:
			// Rooms hold two players, so the first remote player found is the one who left, and
			// the loop stops there.
			foreach (CmPlayer player in Globals.Instance.Players)
			{
				if (!player.IsLocal)
				{
					player.IsConnected = false;
					break;
				}
			}
			break;
		}
	}
	
	override public void OnStatusChanged(StatusCode statusCode)
	{
		base.OnStatusChanged(statusCode);
		
		switch (statusCode)
		{
		// Only send errors and connection exceptions reach ErrorHandler; other status changes are
		// left to the base class.
		case StatusCode.SendError:
			ErrorHandler(statusCode.ToString());
			break;
			
		case StatusCode.ExceptionOnConnect:
		case StatusCode.Exception:
			UnityEngine.Debug.LogWarning("Exception on connection level. Is the server running? Is the address (" + MasterServerAddress + ") reachable?");
			ErrorHandler("Network error: " + statusCode);
			break;
		}
	}
}
