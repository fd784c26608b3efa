/*
 * Sends an order to fire at a world position: the 16-bit object id followed by the three float
 * components of targetPos, 14 bytes in all.
 */
using UnityEngine;
using System;
using System.IO;

public class TargetPositionMessage : NetworkMessage
{
    public Vector3 targetPos; // vehicle is instructed to shoot at this spot (indirect fire)

    public TargetPositionMessage()
    {
    }

    public UInt16 SimulationObjectId { get; set; }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.TargetPosition; }
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write(SimulationObjectId);
        writer.Write(targetPos.x);
        writer.Write(targetPos.y);
        writer.Write(targetPos.z);
    }

    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();
        // Read fills the public targetPos field component by component in x, y, z order, the same
        // order Write uses.
        targetPos.x = reader.ReadSingle();
        targetPos.y = reader.ReadSingle();
        targetPos.z = reader.ReadSingle();
    }
}
