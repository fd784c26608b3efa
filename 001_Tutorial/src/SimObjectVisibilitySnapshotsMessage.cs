/*
 * Sends a simulation object's visibility changes: a 16-bit id, a 16-bit count, then per entry a
 * visibility flag, a one-byte player id and a float time.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

public class SimObjectVisibilitySnapshotsMessage : NetworkMessage
{
    public SimObjectVisibilitySnapshotsMessage()
    {
        Snapshots = new List<VisibilitySnapshot>();
    }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.SimObjectVisibilitySnapshots; }
    }

    public int SimulationObjectId { get; set; }

    public List<VisibilitySnapshot> Snapshots { get; set; }

    public override void Write(BinaryWriter writer)
    {
        writer.Write((UInt16)SimulationObjectId);

        writer.Write((UInt16)Snapshots.Count);
        foreach (var snap in Snapshots)
        {
            writer.Write(snap.isVisible);
            // The player id is narrowed to a byte, so only ids 0 to 255 survive; 300 would arrive
            // as 44.
            writer.Write((byte)snap.PlayerId);
            writer.Write(snap.time);
        }
    }

    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();

        var count = reader.ReadUInt16();
        // Entries are appended to the list the constructor created, so reading into a reused
        // instance accumulates old and new snapshots.
        for (var i = 0; i < count; i++)
        {
            var snap = new VisibilitySnapshot();
            snap.isVisible = reader.ReadBoolean();
            snap.PlayerId = reader.ReadByte();
            snap.time = reader.ReadSingle();
            Snapshots.Add(snap);
        }
    }
}
