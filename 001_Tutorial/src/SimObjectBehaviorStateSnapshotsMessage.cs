/*
 * Defines a message carrying a history of behavior-state snapshots for one simulation object. Each
 * snapshot takes 10 bytes: a state byte, suppression and time floats, and a one-byte boolean. A
 * ushort object id and a ushort count come first. Read appends decoded snapshots to the list in
 * stream order.
 */
using System.Collections.Generic;
using System.IO;

public class SimObjectBehaviorStateSnapshotsMessage : NetworkMessage
{
    public SimObjectBehaviorStateSnapshotsMessage()
    {
        Snapshots = new List<BehaviorStateSnapshot>();
    }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.SimObjectBehaviorStateSnapshots; }
    }

    public int SimulationObjectId
    {
        get;
        set;
    }

    public List<BehaviorStateSnapshot> Snapshots
    {
        get;
        set;
    }

    public override void Write(BinaryWriter writer)
    {
        // The int id is sent as a ushort, and the count as a ushort, which limits a message to
        // 65535 snapshots.
        writer.Write((ushort)SimulationObjectId);
        writer.Write((ushort)Snapshots.Count);
        foreach (var snapshot in Snapshots)
        {
            // The state enum is narrowed to one byte, so only enum values 0 to 255 survive the
            // round trip.
            writer.Write((byte)snapshot.state);
            writer.Write(snapshot.suppression);
            writer.Write(snapshot.time);
            writer.Write(snapshot.isBroken);
        }
    }

    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();
        var count = reader.ReadUInt16();
        for (int i = 0; i < count; ++i)
        {
            var snapshot = new BehaviorStateSnapshot();
            snapshot.state = (BehaviorStateSnapshot.BehaviorState)reader.ReadByte();
            snapshot.suppression = reader.ReadSingle();
            snapshot.time = reader.ReadSingle();
            snapshot.isBroken = reader.ReadBoolean();
            Snapshots.Add(snapshot);
        }
    }
}
