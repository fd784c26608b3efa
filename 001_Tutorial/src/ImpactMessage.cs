using UnityEngine;
using System;
using System.IO;

/// <summary>
/// One round landing, sent by the host of a realtime game as it happens. The ids and enums are
/// narrowed to a byte each.
/// </summary>
public class ImpactMessage : NetworkMessage
{
    public int simulationObjectId;
    public Vector3 impactPosition;
    public ImpactSnapshot.AnnouncementType announcementType;
    public int weaponId;
    public int munitionId;
    public ImpactSnapshot.ImpactType impactType;

    public ImpactMessage()
    {
    }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.Impact; }
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write((UInt16)simulationObjectId);
        writer.Write(impactPosition.x);
        writer.Write(impactPosition.y);
        writer.Write(impactPosition.z);
        writer.Write((byte)announcementType);
        writer.Write((byte)weaponId);
        writer.Write((byte)munitionId);
        writer.Write((byte)impactType);
    }

    public override void Read(BinaryReader reader)
    {
        simulationObjectId = reader.ReadUInt16();
        impactPosition = ReadVec3(reader);
        announcementType = (ImpactSnapshot.AnnouncementType)reader.ReadByte();
        weaponId = reader.ReadByte();
        munitionId = reader.ReadByte();
        impactType = (ImpactSnapshot.ImpactType)reader.ReadByte();
    }
}
