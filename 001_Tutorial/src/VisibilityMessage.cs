/*
 * Sends one simulation object's visibility flag as a 16-bit id and one byte, and gives a readable
 * ToString for the message.
 */
using UnityEngine;
using System;
using System.IO;

public class VisibilityMessage : NetworkMessage
{

    public VisibilityMessage()
    {
    }

    public int SimulationObjectId { get; set; }

    public bool IsVisible { get; set; }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.VisibilityMessage; }
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write((UInt16)SimulationObjectId);
        writer.Write((byte)(IsVisible ? 1 : 0));
    }

    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();
        // Only a byte of exactly 1 reads as visible; every other value reads as not visible.
        IsVisible = reader.ReadByte() == 1;
    }

    public override string ToString()
    {
        return string.Format("[VisibilityMessage: SimulationObjectId={0}, IsVisible={1}, MessageType={2}]", SimulationObjectId, IsVisible, MessageType);
    }
}
