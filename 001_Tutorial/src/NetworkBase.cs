using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The network back end NetworkManager holds: sign-in, matchmaking, and the exchange of messages
/// with the other player, handed to the handlers registered for each message type.
/// </summary>
public abstract class NetworkBase : MonoBehaviour
{
	/// <summary>
	/// Raised with a title and a message when the connection fails.
	/// </summary>
	public event Action<string, string> OnNetworkError;

	/// <summary>
	/// One handler per message type. The network outlives scenes, so a handler registered again in
	/// the next battle replaces the one of the destroyed object.
	/// </summary>
	private Dictionary<Type, Action<NetworkMessage>> messageHandlers = new Dictionary<Type, Action<NetworkMessage>>();

	public abstract float Ping { get; }

	public abstract void Init();

	public abstract void HandleSceneLoading(bool isLoading);

	public abstract void Login(string username, string password, Action<bool, string> resultHandler);

	public abstract void Disconnect(Action onComplete);

	public abstract void Register(string nickname, string password, string email, Action<bool, string> resultHandler);

	public abstract void SendMessage(NetworkMessage msg);

	public abstract void PostAsyncOrders(AllTurnOrdersMessage allMsg);

	public abstract void CreateMatch(int scenarioId, PlayerSkillLevel skillLevel, PlayerStyle style, int forceIndex, Action<bool, string> handler);

	public abstract void CancelMatch();

	public void AddMessageHandler(Type messageType, Action<NetworkMessage> handler)
	{
		messageHandlers[messageType] = handler;
	}

	/// <summary>
	/// Hands the message to the handler for its type; a message nobody handles is dropped.
	/// </summary>
	protected void HandleMessage(NetworkMessage msg)
	{
		Action<NetworkMessage> handler;
		if (messageHandlers.TryGetValue(msg.GetType(), out handler))
		{
			handler(msg);
		}
	}

	protected void RaiseError(string title, string message)
	{
		if (OnNetworkError != null)
		{
			OnNetworkError(title, message);
		}
	}

	/// <summary>
	/// Makes the message that ToDotNetBytes wrote: the type byte says which, then it reads its body.
	/// Bytes after the message are ignored.
	/// </summary>
	protected NetworkMessage FromDotNetBytes(byte[] data)
	{
		BinaryReader reader = new BinaryReader(new MemoryStream(data));
		NetworkMessage msg = CreateMessage((NetworkMessageType)reader.ReadByte());
		msg.Read(reader);
		return msg;
	}

	static NetworkMessage CreateMessage(NetworkMessageType type)
	{
		switch (type)
		{
		case NetworkMessageType.Orders: return new OrdersMessage();
		case NetworkMessageType.MultiOrders: return new MultiOrdersMessage();
		case NetworkMessageType.Occupation: return new OccupationMessage();
		case NetworkMessageType.Pause: return new PauseMessage();
		case NetworkMessageType.ReinforcementArrivalMessage: return new ReinforcementArrivalMessage();
		case NetworkMessageType.ShootMessage: return new ShootMessage();
		case NetworkMessageType.SimObjectBehaviorStateSnapshots: return new SimObjectBehaviorStateSnapshotsMessage();
		case NetworkMessageType.SimObjectDamageSnapshots: return new SimObjectDamageSnapshotsMessage();
		case NetworkMessageType.SimObjectExplosionSnapshots: return new SimObjectExplosionSnapshotsMessage();
		case NetworkMessageType.SimObjectImpactSnapshots: return new SimObjectImpactSnapshotsMessage();
		case NetworkMessageType.SimObjectLaunches: return new SimObjectLaunchesMessage();
		case NetworkMessageType.SimObjectPositionSnapshots: return new SimObjectPositionSnapshotsMessage();
		case NetworkMessageType.SimObjectRadioSnapshots: return new SimObjectRadioSnapshotsMessage();
		case NetworkMessageType.SimObjectShotSnapshots: return new SimObjectShotSnapshotsMessage();
		case NetworkMessageType.SimObjectTurretAngleSnapshots: return new SimObjectTurretAngleSnapshotsMessage();
		case NetworkMessageType.SimObjectVisibilitySnapshots: return new SimObjectVisibilitySnapshotsMessage();
		case NetworkMessageType.SimObjectVoiceSnapshots: return new SimObjectVoiceSnapshotsMessage();
		case NetworkMessageType.SimResults: return new SimResultsMessage();
		case NetworkMessageType.Suppression: return new SuppressionMessage();
		case NetworkMessageType.Surrender: return new SurrenderMessage();
		case NetworkMessageType.TargetObject: return new TargetObjectMessage();
		case NetworkMessageType.TargetPosition: return new TargetPositionMessage();
		case NetworkMessageType.TurnCalculatedMessage: return new TurnCalculatedMessage();
		case NetworkMessageType.TurretAngle: return new TurretAngleMessage();
		case NetworkMessageType.VisibilityMessage: return new VisibilityMessage();
		case NetworkMessageType.VoiceMessage: return new VoiceMessage();
		case NetworkMessageType.DeadReckonState: return new DeadReckonStateMessage();
		case NetworkMessageType.BehaviorState: return new BehaviorStateMessage();
		case NetworkMessageType.Impact: return new ImpactMessage();
		case NetworkMessageType.Crater: return new CraterMessage();
		case NetworkMessageType.Chat: return new ChatMessage();
		case NetworkMessageType.AAR: return new AARMessage();
		case NetworkMessageType.Calculation: return new CalculationMessage();
		case NetworkMessageType.AllTurnOrders: return new AllTurnOrdersMessage();
		default: throw new InvalidDataException("Unknown message type " + type);
		}
	}

	protected byte[] ToDotNetBytes(NetworkMessage msg)
	{
		return msg.Serialize();
	}

	/// <summary>
	/// Forgets the handlers, whose objects are gone once the network is switched off.
	/// </summary>
	protected void BaseOnDisable()
	{
		messageHandlers.Clear();
	}
}
