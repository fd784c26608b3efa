/*
 * Defines a message carrying impact snapshots for one simulation object: where and when each
 * impact happened, its type, the munition and weapon involved, and an announcement type. Each
 * record is 20 bytes, made of three position floats, a time float and four single bytes. Read
 * reverses Write field by field, casting the type bytes back into their enums.
 */
using System.Collections.Generic;
using System.IO;

public class SimObjectImpactSnapshotsMessage : NetworkMessage
{
    public SimObjectImpactSnapshotsMessage()
    {
        Snapshots = new List<ImpactSnapshot>();
    }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.SimObjectImpactSnapshots; }
    }

    public int SimulationObjectId
    {
        get;
        set;
    }

    public List<ImpactSnapshot> Snapshots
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
            writer.Write(snapshot.impactPos.x);
            writer.Write(snapshot.impactPos.y);
            writer.Write(snapshot.impactPos.z);
            writer.Write(snapshot.impactTime);
            // These four values are narrowed to one byte each, so only values 0 to 255 are
            // preserved.
            writer.Write((byte)snapshot.impactType);
            writer.Write((byte)snapshot.munitionId);
            writer.Write((byte)snapshot.WeaponId);
            writer.Write((byte)snapshot.announcementType);
        }
    }

    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();
        var count = reader.ReadUInt16();
        for (int i = 0; i < count; ++i)
        {
            var snapshot = new ImpactSnapshot();
            snapshot.impactPos = ReadVec3(reader);
            snapshot.impactTime = reader.ReadSingle();
            // Any byte value is cast into the enum without validation, so unknown values pass
            // through as unnamed enum values.
            snapshot.impactType = (ImpactSnapshot.ImpactType)reader.ReadByte();
            snapshot.munitionId = reader.ReadByte();
            snapshot.WeaponId = reader.ReadByte();
            snapshot.announcementType = (ImpactSnapshot.AnnouncementType)reader.ReadByte();
            Snapshots.Add(snapshot);
        }
    }
}
