/*
 * Defines a message reporting that a simulation object fired, identified by weapon and munition
 * ids, with the projectile's start position and velocity. Write and Read exchange the fields in
 * the same fixed order. Vectors are sent as their x, y and z components.
 */
using UnityEngine;
using System.IO;
public class ShootMessage : NetworkMessage
{
    public ShootMessage()
    { }

    public ushort SimulationObjectId
    {
        get;
        set;
    }

    public byte WeaponId
    {
        get;
        set;
    }

    public byte MunitionId
    {
        get;
        set;
    }

    /// <summary>
    /// These are public fields rather than properties, so Read can assign x, y and z directly;
    /// assigning a component of a struct returned by a property does not compile.
    /// </summary>
    public Vector3 position;
    public Vector3 velocity;

    public override NetworkMessageType MessageType
    {
        get
        {
            return NetworkMessageType.ShootMessage;
        }
    }

    /// <summary>
    /// Fixed 28 bytes: ushort, two bytes, then six floats.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
        writer.Write(SimulationObjectId);
        writer.Write(WeaponId);
        writer.Write(MunitionId);
        writer.Write(position.x);
        writer.Write(position.y);
        writer.Write(position.z);
        writer.Write(velocity.x);
        writer.Write(velocity.y);
        writer.Write(velocity.z);
    }

    /// <summary>
    /// The field order must match Write exactly, because the layout has no tags.
    /// </summary>
    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();
        WeaponId = reader.ReadByte();
        MunitionId = reader.ReadByte();
        position.x = reader.ReadSingle();
        position.y = reader.ReadSingle();
        position.z = reader.ReadSingle();
        velocity.x = reader.ReadSingle();
        velocity.y = reader.ReadSingle();
        velocity.z = reader.ReadSingle();
    }
}
