/*
 * Sends one simulation object's suppression level and broken flag as a 16-bit id, a float and a
 * one-byte flag.
 */
using UnityEngine;
using System;
using System.IO;

public class SuppressionMessage : NetworkMessage
{
    public SuppressionMessage()
    {
    }

    public int SimulationObjectId { get; set; }

    public float Suppression { get; set; }

    public bool IsBroken { get; set; }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.Suppression; }
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write((UInt16)SimulationObjectId);
        writer.Write(Suppression);
        writer.Write((byte)(IsBroken ? 1 : 0));
    }

    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();
        Suppression = reader.ReadSingle();
        // Only a byte equal to 1 reads as broken; any other value, not just 0, reads as false.
        IsBroken = reader.ReadByte() == 1;
    }
}
