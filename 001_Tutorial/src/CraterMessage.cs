/*
 * Carries a crater's world position and birth time, with the ids of its unit, weapon and munition;
 * Read must take fields back in the same order and widths that Write puts them out.
 */
using UnityEngine;
using System;
using System.IO;

/// <summary>
/// A crater left by a munition, recorded by the host so that the other side draws it too.
/// </summary>
public class CraterMessage : NetworkMessage
{
    public CraterMessage()
    {
    }

    public int SimulationObjectId { get; set; }

    public int WeaponId { get; set; }

    public int MunitionId { get; set; }

    public Vector3 Position { get; set; }

    public float BirthTime { get; set; }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.Crater; }
    }

    public override void Write(BinaryWriter writer)
    {
        // Ids are narrowed on the wire: the unit id to 16 bits, weapon and munition ids to one
        // byte each, so a weapon id of 256 arrives as 0.
        writer.Write((UInt16)SimulationObjectId);
        writer.Write((byte)WeaponId);
        writer.Write((byte)MunitionId);
        // Three floats in x, y, z order.
        writer.Write(Position.x);
        writer.Write(Position.y);
        writer.Write(Position.z);
        writer.Write(BirthTime);
    }

    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();
        WeaponId = reader.ReadByte();
        MunitionId = reader.ReadByte();
        Position = ReadVec3(reader);
        BirthTime = reader.ReadSingle();
    }
}
