/*
 * Defines a message carrying explosion snapshots for one simulation object. Each snapshot is a
 * position, a force factor and a time, taking 20 bytes. A ushort id and a ushort count lead the
 * message. Write emits the vector as x, y, z, and Read decodes it with ReadVec3 before the two
 * floats.
 */
using System.Collections.Generic;
using System.IO;

public class SimObjectExplosionSnapshotsMessage : NetworkMessage
{
    public SimObjectExplosionSnapshotsMessage()
    {
        Snapshots = new List<ExplosionSnapshot>();
    }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.SimObjectExplosionSnapshots; }
    }

    public int SimulationObjectId
    {
        get;
        set;
    }

    public List<ExplosionSnapshot> Snapshots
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
            // Position is written component by component. ReadVec3 on the receiving side has to
            // consume these same three floats in x, y, z order.
            writer.Write(snapshot.Position.x);
            writer.Write(snapshot.Position.y);
            writer.Write(snapshot.Position.z);
            writer.Write(snapshot.ForceFactor);
            writer.Write(snapshot.Time);
        }
    }

    /// <summary>
    /// Snapshots are appended, so reading into a reused instance would mix old and new entries.
    /// </summary>
    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();
        var count = reader.ReadUInt16();
        for (int i = 0; i < count; ++i)
        {
            var snapshot = new ExplosionSnapshot();
            snapshot.Position = ReadVec3(reader);
            snapshot.ForceFactor = reader.ReadSingle();
            snapshot.Time = reader.ReadSingle();
            Snapshots.Add(snapshot);
        }
    }
}
