using UnityEngine;
using System;
using System.IO;

/// <summary>
/// Position and facing of one unit on the ground plane, sent a few times a second in a realtime
/// game. x is world x and y is world z.
/// </summary>
public class DeadReckonStateMessage : NetworkMessage
{
    public Vector2 position;
    public Vector2 facing;

    public DeadReckonStateMessage()
    {
    }

    public int SimulationObjectId { get; set; }

    /// <summary>
    /// The facing as an angle on the ground, counter-clockwise from world x.
    /// </summary>
    public float GroundAngleRadians
    {
        get { return Mathf.Atan2(facing.y, facing.x); }
    }

    /// <summary>
    /// A lost state is replaced by the next one a third of a second later.
    /// </summary>
    public override bool IsGuaranteed
    {
        get { return false; }
    }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.DeadReckonState; }
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write((UInt16)SimulationObjectId);
        writer.Write(position.x);
        writer.Write(position.y);
        writer.Write(facing.x);
        writer.Write(facing.y);
    }

    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();
        position = new Vector2(reader.ReadSingle(), reader.ReadSingle());
        facing = new Vector2(reader.ReadSingle(), reader.ReadSingle());
    }
}
