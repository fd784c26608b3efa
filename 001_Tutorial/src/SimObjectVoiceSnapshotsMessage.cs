/*
 * Serializes a simulation object's timed voice events as a 16-bit id, a 16-bit count and, per
 * entry, a float time plus the event type packed into one byte.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

public class SimObjectVoiceSnapshotsMessage : NetworkMessage
{
    public SimObjectVoiceSnapshotsMessage()
    {
        Snapshots = new List<VoiceSnapshot>();
    }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.SimObjectVoiceSnapshots; }
    }

    public int SimulationObjectId { get; set; }

    public List<VoiceSnapshot> Snapshots { get; set; }

    public override void Write(BinaryWriter writer)
    {
        writer.Write((UInt16)SimulationObjectId);

        writer.Write((UInt16)Snapshots.Count);
        foreach (var snap in Snapshots)
        {
            writer.Write(snap.Time);
            writer.Write((Byte)snap.Type);
        }
    }

    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();

        var count = reader.ReadUInt16();
        for (var i = 0; i < count; i++)
        {
            var snap = new VoiceSnapshot();
            snap.Time = reader.ReadSingle();
            // The byte is cast straight back to the enum type, so a type round-trips only if its
            // numeric value lies within 0 to 255.
            snap.Type = (VoiceSnapshot.VoiceSnapshotType)reader.ReadByte();
            Snapshots.Add(snap);
        }
    }
}
