using System;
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
		throw new NotImplementedException();
	}

	protected void HandleMessage(NetworkMessage msg)
	{
		throw new NotImplementedException();
	}

	protected void RaiseError(string title, string message)
	{
		if (OnNetworkError != null)
		{
			OnNetworkError(title, message);
		}
	}

	protected NetworkMessage FromDotNetBytes(byte[] data)
	{
		throw new NotImplementedException();
	}

	protected byte[] ToDotNetBytes(NetworkMessage msg)
	{
		return msg.Serialize();
	}

	protected void BaseOnDisable()
	{
		throw new NotImplementedException();
	}
}
