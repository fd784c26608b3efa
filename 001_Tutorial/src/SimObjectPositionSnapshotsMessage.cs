/*
 * Defines a message carrying position and facing snapshots for one simulation object over time.
 * Each snapshot takes 28 bytes: a position vector, a facing vector and a time float. These follow
 * a ushort id and a ushort count, which caps a message at 65535 snapshots. Read reverses Write and
 * appends the snapshots in stream order.
 */
using System.Collections.Generic;
using System.IO;

public class SimObjectPositionSnapshotsMessage : NetworkMessage
{
    public SimObjectPositionSnapshotsMessage()
    {
        Snapshots = new List<PositionSnapshot>();
    }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.SimObjectPositionSnapshots; }
    }

    public int SimulationObjectId
    {
        get;
        set;
    }

    public List<PositionSnapshot> Snapshots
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
            writer.Write(snapshot.position.x);
            writer.Write(snapshot.position.y);
            writer.Write(snapshot.position.z);
            // Facing is sent as a full three-component vector, not an angle, so every snapshot
            // costs 12 bytes for it.
            writer.Write(snapshot.facing.x);
            writer.Write(snapshot.facing.y);
            writer.Write(snapshot.facing.z);
            writer.Write(snapshot.time);
        }
    }

    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();
        var count = reader.ReadUInt16();
        for (int i = 0; i < count; ++i)
        {
            var snapshot = new PositionSnapshot();
            snapshot.position = ReadVec3(reader);
            snapshot.facing = ReadVec3(reader);
            snapshot.time = reader.ReadSingle();
            Snapshots.Add(snapshot);
        }
    }
}
