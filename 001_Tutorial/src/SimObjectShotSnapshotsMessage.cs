/*
 * Serializes a simulation object's list of shot records to a binary stream and rebuilds it on the
 * receiving side, with Read consuming fields in exactly the order Write emits them. The payload is
 * a 16-bit object id, a 16-bit count, then one fixed-order record per shot.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

public class SimObjectShotSnapshotsMessage : NetworkMessage
{
    public SimObjectShotSnapshotsMessage()
    {
        Snapshots = new List<ShotSnapshot>();
    }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.SimObjectShotSnapshots; }
    }

    public int SimulationObjectId { get; set; }

    public List<ShotSnapshot> Snapshots { get; set; }

    public override void Write(BinaryWriter writer)
    {
        // The id is truncated to 16 bits, so ids above 65535 wrap; 70000 would arrive as 4464.
        writer.Write((UInt16)SimulationObjectId);

        writer.Write((UInt16)Snapshots.Count);
        foreach (var snap in Snapshots)
        {
            writer.Write(snap.origin.x);
            writer.Write(snap.origin.y);
            writer.Write(snap.origin.z);
            writer.Write(snap.velocity.x);
            writer.Write(snap.velocity.y);
            writer.Write(snap.velocity.z);
            // Both the munition id and the weapon id are narrowed to one byte, and Read expects
            // exactly one byte for each.
            writer.Write((Byte)snap.munitionId);
            // Read takes this value as Int16, so it must serialize to two bytes or every later
            // field shifts.
            writer.Write(snap.munitionRemaining);
            writer.Write(snap.shootTime);
            writer.Write((Byte)snap.WeaponId);
            writer.Write(snap.duration);
        }
    }

    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();

        var count = reader.ReadUInt16();
        for (var i = 0; i < count; i++)
        {
            var snap = new ShotSnapshot();
            snap.origin = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            snap.velocity = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            snap.munitionId = reader.ReadByte();
            snap.munitionRemaining = reader.ReadInt16();
            snap.shootTime = reader.ReadSingle();
            snap.WeaponId = reader.ReadByte();
            snap.duration = reader.ReadSingle();
            Snapshots.Add(snap);
        }
    }
}
