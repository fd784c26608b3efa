/*
 * Sends which player surrenders, as a single byte.
 */
using UnityEngine;
using System;
using System.IO;

public class SurrenderMessage : NetworkMessage
{
    public SurrenderMessage()
    {
    }

    public UInt16 PlayerId { get; set; }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.Surrender; }
    }

    public override void Write(BinaryWriter writer)
    {
        // The 16-bit id is cut to its low byte, so only ids 0 to 255 arrive intact; 300 would read
        // back as 44.
        writer.Write((byte)PlayerId);
    }

    public override void Read(BinaryReader reader)
    {
        PlayerId = reader.ReadByte();
    }
}
