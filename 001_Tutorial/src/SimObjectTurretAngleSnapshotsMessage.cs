/*
 * Carries a simulation object's turret angle readings over time as a 16-bit id, a 16-bit count and
 * a time/angle float pair per entry, with Write and Read mirroring each other.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

public class SimObjectTurretAngleSnapshotsMessage : NetworkMessage
{
    public SimObjectTurretAngleSnapshotsMessage()
    {
        Snapshots = new List<TurretAngleSnapshot>();
    }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.SimObjectTurretAngleSnapshots; }
    }

    public int SimulationObjectId { get; set; }

    public List<TurretAngleSnapshot> Snapshots { get; set; }

    public override void Write(BinaryWriter writer)
    {
        writer.Write((UInt16)SimulationObjectId);

        // The count is cast to 16 bits, so a list must stay within 65535 entries or the reader's
        // loop length no longer matches the written records.
        writer.Write((UInt16)Snapshots.Count);
        foreach (var snap in Snapshots)
        {
            writer.Write(snap.time);
            writer.Write(snap.angle);
        }
    }

    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();

        var count = reader.ReadUInt16();
        for (var i = 0; i < count; i++)
        {
            var snap = new TurretAngleSnapshot();
            snap.time = reader.ReadSingle();
            snap.angle = reader.ReadSingle();
            Snapshots.Add(snap);
        }
    }
}
