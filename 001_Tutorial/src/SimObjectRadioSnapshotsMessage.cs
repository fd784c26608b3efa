/*
 * Defines a message carrying radio-message snapshots for one simulation object. Each snapshot is a
 * one-byte message enum plus a float time, taking 5 bytes, after a ushort id and a ushort count.
 */
using System.Collections.Generic;
using System.IO;

public class SimObjectRadioSnapshotsMessage : NetworkMessage
{
    public SimObjectRadioSnapshotsMessage()
    {
        Snapshots = new List<RadioSnapshot>();
    }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.SimObjectRadioSnapshots; }
    }

    public int SimulationObjectId
    {
        get;
        set;
    }

    public List<RadioSnapshot> Snapshots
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
            // The enum is narrowed to one byte, so only values 0 to 255 round-trip.
            writer.Write((byte)snapshot.Message);
            writer.Write(snapshot.Time);
        }
    }

    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();
        var count = reader.ReadUInt16();
        for (int i = 0; i < count; ++i)
        {
            var snapshot = new RadioSnapshot();
            // Read decodes the enum and time in the same order Write emits them, and appends each
            // snapshot to the list.
            snapshot.Message = (RadioSnapshot.RadioMessage)reader.ReadByte();
            snapshot.Time = reader.ReadSingle();
            Snapshots.Add(snapshot);
        }
    }
}
