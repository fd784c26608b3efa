// Stand-in for the game server's wire protocol: the frames that the Photon client stand-in and the relay stand-in (stubs/PhotonRelay) exchange.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace ExitGames.Client.Photon
{
	/// <summary>
	/// A frame is its length (int), then kind, code, return code, message and parameters. Values are null,
	/// bool, byte, int (enums go as int), string, byte[] and tables of these, read back as TTable.
	/// </summary>
	internal static class RelayWire<TTable> where TTable : Dictionary<object, object>, new()
	{
		public const byte Request = 0, Response = 1, Event = 2;
		// operation codes; the relay answers every request except RaiseEvent, in order
		public const byte Authenticate = 230, JoinRandomGame = 225, CreateGame = 227, Leave = 254, RaiseEvent = 253;
		public const byte JoinEvent = 255, LeaveEvent = 254;
		public const byte ActorNr = 254, ActorList = 252, Properties = 251, PlayerName = 249, IsVisible = 248, IsOpen = 247, CustomEventContent = 245, Code = 244;
		public const short Ok = 0, NoRandomMatchFound = 32760;

		public static void Write(Stream stream, byte kind, byte code, short returnCode, string message, Dictionary<byte, object> parameters)
		{
			MemoryStream frame = new MemoryStream();
			BinaryWriter w = new BinaryWriter(frame);
			w.Write(0);
			w.Write(kind);
			w.Write(code);
			w.Write(returnCode);
			w.Write(message ?? string.Empty);
			w.Write(parameters.Count);
			foreach (KeyValuePair<byte, object> p in parameters)
			{
				w.Write(p.Key);
				WriteValue(w, p.Value);
			}
			frame.Position = 0;
			w.Write((int)frame.Length - 4);
			lock (stream)
			{
				stream.Write(frame.GetBuffer(), 0, (int)frame.Length);
			}
		}

		public static (byte Kind, byte Code, short ReturnCode, string Message, Dictionary<byte, object> Parameters) Read(BinaryReader reader)
		{
			BinaryReader r = new BinaryReader(new MemoryStream(reader.ReadBytes(reader.ReadInt32())));
			byte kind = r.ReadByte(), code = r.ReadByte();
			short returnCode = r.ReadInt16();
			string message = r.ReadString();
			Dictionary<byte, object> parameters = new Dictionary<byte, object>();
			for (int n = r.ReadInt32(); n > 0; n--)
			{
				parameters[r.ReadByte()] = ReadValue(r);
			}
			return (kind, code, returnCode, message, parameters);
		}

		static void WriteValue(BinaryWriter w, object value)
		{
			switch (value)
			{
			case null: w.Write((byte)0); break;
			case bool b: w.Write((byte)1); w.Write(b); break;
			case byte b: w.Write((byte)2); w.Write(b); break;
			case int or Enum: w.Write((byte)3); w.Write(Convert.ToInt32(value)); break;
			case string s: w.Write((byte)4); w.Write(s); break;
			case byte[] a: w.Write((byte)5); w.Write(a.Length); w.Write(a); break;
			case IDictionary t:
				w.Write((byte)6);
				w.Write(t.Count);
				foreach (DictionaryEntry e in t)
				{
					WriteValue(w, e.Key);
					WriteValue(w, e.Value);
				}
				break;
			default: throw new NotSupportedException("The relay does not carry values of type " + value.GetType());
			}
		}

		static object ReadValue(BinaryReader r)
		{
			switch (r.ReadByte())
			{
			case 0: return null;
			case 1: return r.ReadBoolean();
			case 2: return r.ReadByte();
			case 3: return r.ReadInt32();
			case 4: return r.ReadString();
			case 5: return r.ReadBytes(r.ReadInt32());
			case 6:
				TTable t = new TTable();
				for (int n = r.ReadInt32(); n > 0; n--)
				{
					t[ReadValue(r)] = ReadValue(r);
				}
				return t;
			default: throw new IOException("Malformed relay frame");
			}
		}
	}
}
