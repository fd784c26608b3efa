/*
 * Sends one simulation object's current turret angle, with the angle packed through
 * WritePackedFloat and ReadPackedFloat rather than as a plain float.
 */
using UnityEngine;
using System;
using System.IO;

public class TurretAngleMessage : NetworkMessage
{

    public TurretAngleMessage()
    {
    }

    public float CurrentAngle { get; set; }

    public int SimulationObjectId { get; set; }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.TurretAngle; }
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write((UInt16)SimulationObjectId);
        WritePackedFloat(CurrentAngle, 360 * 2.1f, true, writer);
    }

    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();
        // Read passes the same 756 and true that Write uses; the packed value decodes correctly
        // only while both calls use identical arguments.
        CurrentAngle = ReadPackedFloat(360 * 2.1f, true, reader);
    }

    public override bool IsGuaranteed
    {
        get { return true; }
    }
}
