/*
 * Sends a targeting order as three unchanged 16-bit values, the acting simulation object, a target
 * building id and a target object id, six bytes in all, read back in the same order.
 */
using UnityEngine;
using System;
using System.IO;

public class TargetObjectMessage : NetworkMessage
{
    public TargetObjectMessage()
    {
    }

    public UInt16 SimulationObjectId { get; set; }

    public UInt16 TargetBuildingId { get; set; }

    public UInt16 TargetObjectId { get; set; }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.TargetObject; }
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write(SimulationObjectId);
        writer.Write(TargetBuildingId);
        writer.Write(TargetObjectId);
    }

    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();
        TargetBuildingId = reader.ReadUInt16();
        TargetObjectId = reader.ReadUInt16();
    }
}
