/*
 * Defines a message carrying damage snapshots for one simulation object, each with effect start
 * time, component name, effect mask, remaining endurance and time. Because the component name is a
 * length-prefixed string, snapshot records vary in size and can only be parsed sequentially. Read
 * decodes them in the same order Write emits them and appends each to the list.
 */
using System.Collections.Generic;
using System.IO;

public class SimObjectDamageSnapshotsMessage : NetworkMessage
{
    public SimObjectDamageSnapshotsMessage()
    {
        Snapshots = new List<DamageSnapshot>();
    }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.SimObjectDamageSnapshots; }
    }

    public int SimulationObjectId
    {
        get;
        set;
    }

    public List<DamageSnapshot> Snapshots
    {
        get;
        set;
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write((ushort)SimulationObjectId);
        writer.Write((ushort)Snapshots.Count);
        foreach (var snapshot in Snapshots)
        {
            writer.Write(snapshot.beginEffectRealTime);
            // BinaryWriter prefixes the string with its 7-bit encoded length, which ReadString
            // uses to know how many bytes to consume.
            writer.Write(snapshot.componentName);
            // Only the low 8 bits of the mask are sent, so any effect flags above bit 7 do not
            // survive the round trip.
            writer.Write((byte)snapshot.effectTypeMask);
            writer.Write(snapshot.enduranceRemaining);
            writer.Write(snapshot.time);
        }
    }

    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();
        var count = reader.ReadUInt16();
        for (int i = 0; i < count; ++i)
        {
            var snapshot = new DamageSnapshot();
            snapshot.beginEffectRealTime = reader.ReadSingle();
            snapshot.componentName = reader.ReadString();
            snapshot.effectTypeMask = reader.ReadByte();
            snapshot.enduranceRemaining = reader.ReadSingle();
            snapshot.time = reader.ReadSingle();
            Snapshots.Add(snapshot);
        }
    }
}
