// Stand-in for the Photon client library's common types (ExitGames.Client.Photon and .Lite), as PhotonClient.cs and PhotonNetwork.cs use them.
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon
{
	/// <summary>
	/// A table whose indexer answers null for a missing key.
	/// </summary>
	public class Hashtable : Dictionary<object, object>
	{
		public new object this[object key]
		{
			get { object value; return TryGetValue(key, out value) ? value : null; }
			set { base[key] = value; }
		}
	}

	public class OperationResponse
	{
		public byte OperationCode { get; internal set; }
		public short ReturnCode { get; internal set; }
		public string DebugMessage { get; internal set; }
		public Dictionary<byte, object> Parameters { get; internal set; }

		public string ToStringFull()
		{
			return string.Format("OperationResponse {0}: ReturnCode: {1} ({2}). Parameters: {{{3}}}", OperationCode, ReturnCode, DebugMessage,
				string.Join(", ", Parameters.Select(p => p.Key + "=" + p.Value)));
		}
	}

	public class EventData
	{
		public byte Code { get; internal set; }
		public Dictionary<byte, object> Parameters { get; internal set; }
	}

	public enum StatusCode
	{
		Connect,
		Disconnect,
		Exception,
		ExceptionOnConnect,
		SendError,
	}

	/// <summary>
	/// Registers engine types for serialization. The relay's frames carry only the game's byte arrays, so
	/// there is nothing to register.
	/// </summary>
	public static class CustomTypes
	{
		public static void Register()
		{
		}
	}
}

namespace ExitGames.Client.Photon.Lite
{
	public enum EventCaching { DoNotCache }

	public enum ReceiverGroup { Others }
}
