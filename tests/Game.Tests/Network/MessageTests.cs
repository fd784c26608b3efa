/*
 * Checks the binary form of every NetworkMessage subclass in the message assembly. A message
 * filled by reflection is written, read into a fresh instance and written again, then serialized
 * and decoded through PhotonNetwork's FromDotNetBytes. Each case first rebuilds the engine state
 * and a BattleGlobals with a set simulation time and local player.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests.Network
{
	// Every message, filled with values that survive its narrowing, is written and read back.
	public class MessageTests
	{
		/// <summary>
		/// Subclassed only so the test can call FromDotNetBytes.
		/// </summary>
		class Decoder : PhotonNetwork
		{
			public NetworkMessage Decode (byte[] data) { return FromDotNetBytes (data); }
		}

		/// <summary>
		/// IsSubclassOf also counts indirect subclasses, so deeper message types are included.
		/// </summary>
		static Type[] types = typeof (NetworkMessage).Assembly.GetTypes ().Where (t => t.IsSubclassOf (typeof (NetworkMessage))).ToArray ();

		public static TheoryData<Type> Messages ()
		{
			return new TheoryData<Type> (types);
		}

		[Theory]
		[MemberData (nameof (Messages))]
		public void ReadsBackWhatItWrote (Type type)
		{
			Engine.Reset ();
			BattleGlobals battle = new GameObject ("Battle").AddComponent<BattleGlobals> ();
			battle.SimulationTimeTotal = 12.5f;
			typeof (BattleGlobals).GetProperty ("LocalPlayer").SetValue (battle, new CmPlayer ("Anna"));
			NetworkMessage sent = Make (type);
			Fill (sent);
			byte[] body = Body (sent);

			NetworkMessage read = Make (type);
			MemoryStream stream = new MemoryStream (body);
			read.Read (new BinaryReader (stream));
			// Read must consume exactly the bytes Write produced, no fewer and no more.
			Assert.Equal (body.Length, stream.Position);
			Assert.Equal (body, Body (read));

			// Nine zero bytes are appended to the serialized form; the decoder must still give the
			// same type and the same body.
			NetworkMessage received = new GameObject ("Network").AddComponent<Decoder> ().Decode (sent.Serialize ().Concat (new byte[9]).ToArray ());
			Assert.IsType (type, received);
			Assert.Equal (body, Body (received));
		}

		static NetworkMessage Make (Type type)
		{
			return (NetworkMessage)Activator.CreateInstance (type);
		}

		static byte[] Body (NetworkMessage msg)
		{
			MemoryStream stream = new MemoryStream ();
			msg.Write (new BinaryWriter (stream));
			return stream.ToArray ();
		}

		// Sets each public field and property, and puts two filled items in each list.
		static void Fill (object target)
		{
			foreach (MemberInfo member in target.GetType ().GetMembers (BindingFlags.Public | BindingFlags.Instance)) {
				FieldInfo field = member as FieldInfo;
				PropertyInfo property = member as PropertyInfo;
				// Methods, events, and read-only or indexed properties get no type and are
				// skipped.
				Type type = field != null ? field.FieldType : property != null && property.CanWrite && property.GetIndexParameters ().Length == 0 ? property.PropertyType : null;
				if (type == null) {
					continue;
				}
				object value = field != null ? field.GetValue (target) : property.GetValue (target);
				// A list takes its item type from the first generic argument; the list itself must
				// already exist.
				if (value is IList list) {
					for (int i = 0; i < 2; i++) {
						object item = Activator.CreateInstance (type.GetGenericArguments ()[0]);
						Fill (item);
						list.Add (item);
					}
					continue;
				}
				if (value is NetworkMessage) {
					Fill (value);
					continue;
				}
				// The seed is the member's name length: "Text" has length 4, giving "text4", and a
				// float member of that length gets 2.5.
				value = Sample (type, member.Name.Length);
				if (value == null) {
					continue;
				}
				if (field != null) {
					field.SetValue (target, value);
				} else {
					property.SetValue (target, value);
				}
			}
		}

		// A value that differs from the default and fits a byte; seed varies it between members.
		static object Sample (Type type, int seed)
		{
			// n is always 1, 2 or 3, so enum values and vector parts stay small.
			int n = 1 + seed % 3;
			if (type.IsEnum) return Enum.ToObject (type, n);
			if (type == typeof (bool)) return true;
			if (type == typeof (string)) return "text" + seed;
			if (type == typeof (float)) return n + 0.5f;
			if (type == typeof (Vector3)) return new Vector3 (n, n + 1, n + 2);
			if (type == typeof (Vector2)) return new Vector2 (n, n + 1);
			// Other primitives get the seed itself, such as 4 for a member named "Text".
			if (type.IsPrimitive) return Convert.ChangeType (seed, type);
			return null;
		}
	}
}
