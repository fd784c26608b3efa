using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Base of every message the two sides exchange. The body is written little-endian with
/// BinaryWriter; Serialize puts the type byte in front so a payload describes itself.
/// </summary>
public abstract class NetworkMessage
{
	public abstract NetworkMessageType MessageType { get; }

	public abstract void Write(BinaryWriter writer);

	public abstract void Read(BinaryReader reader);

	/// <summary>
	/// Whether the message must arrive. Only a state that is soon sent again may be lost.
	/// </summary>
	public virtual bool IsGuaranteed
	{
		get { return true; }
	}

	/// <summary>
	/// The type byte, then the body.
	/// </summary>
	public byte[] Serialize()
	{
		using (MemoryStream stream = new MemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write((byte)MessageType);
			Write(writer);
			writer.Flush();
			return stream.ToArray();
		}
	}

	protected static Vector3 ReadVec3(BinaryReader reader)
	{
		return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
	}

	/// <summary>
	/// Packs a value in [-range, range] (signed) or [0, range] into 16 bits.
	/// </summary>
	protected void WritePackedFloat(float value, float range, bool signed, BinaryWriter writer)
	{
		if (signed)
		{
			writer.Write((short)Math.Round(Mathf.Clamp(value / range, -1f, 1f) * short.MaxValue));
		}
		else
		{
			writer.Write((ushort)Math.Round(Mathf.Clamp(value / range, 0f, 1f) * ushort.MaxValue));
		}
	}

	protected float ReadPackedFloat(float range, bool signed, BinaryReader reader)
	{
		if (signed)
		{
			return reader.ReadInt16() * range / short.MaxValue;
		}
		return reader.ReadUInt16() * range / ushort.MaxValue;
	}
}
