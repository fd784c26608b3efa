using System;
using System.IO;

/// <summary>
/// The new behaviour state of one unit, sent when it changes in a realtime game.
/// </summary>
public class BehaviorStateMessage : NetworkMessage
{
    public BehaviorStateMessage()
    {
    }

    public int SimulationObjectId { get; set; }

    public BehaviorStateSnapshot.BehaviorState BehaviorState { get; set; }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.BehaviorState; }
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write((UInt16)SimulationObjectId);
        writer.Write((byte)BehaviorState);
    }

    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();
        BehaviorState = (BehaviorStateSnapshot.BehaviorState)reader.ReadByte();
    }
}
