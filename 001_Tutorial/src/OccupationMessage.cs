/*
 * Defines a message saying that one simulation object occupies a slot in another object, either a
 * building or not. It serializes to a fixed 6 bytes: two ushort ids, a flag byte and the slot
 * byte.
 */
using System.IO;

public class OccupationMessage : NetworkMessage
{
    public OccupationMessage()
    {
    }

    public int SimulationObjectId
    {
        get;
        set;
    }
    public int OccupiedObjectId
    {
        get;
        set;
    }
    public bool IsBuilding
    {
        get;
        set;
    }
    public byte OccupationSlot
    {
        get;
        set;
    }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.Occupation; }
    }

    public override void Write(BinaryWriter writer)
    {
        // The ids are held as int but sent as ushort, so only values 0 to 65535 survive the round
        // trip unchanged.
        writer.Write((ushort)SimulationObjectId);
        writer.Write((ushort)OccupiedObjectId);
        writer.Write(IsBuilding ? (byte)1 : (byte)0);
        writer.Write(OccupationSlot);
    }

    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();
        OccupiedObjectId = reader.ReadUInt16();
        // Only a byte value of exactly 1 reads back as true.
        IsBuilding = reader.ReadByte() == 1;
        OccupationSlot = reader.ReadByte();
    }
}
