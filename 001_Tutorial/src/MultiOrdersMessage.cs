/*
 * Defines a network message that carries a list of orders for one simulation object and serializes
 * it to a binary stream or reads it back. Each order is spread across seven parallel lists, and
 * the entry at index i of every list together describes the i-th order. Write emits the object id
 * and the order count, then one record per order. Read expects the same layout in the same order.
 * Read appends to the lists, so it should be called on a freshly constructed instance.
 */
using System.Collections.Generic;
using System.IO;

public class MultiOrdersMessage : NetworkMessage
{
    /// <summary>
    /// The lists start empty so that Read can append to them and callers can add orders without
    /// allocating.
    /// </summary>
    public MultiOrdersMessage()
    {
        LocationX = new List<float>();
        LocationY = new List<float>();
        LocationZ = new List<float>();
        OrderType = new List<byte>();
        DestinationBuildingId = new List<ushort>();
        DestinationVehicleId = new List<ushort>();
        PauseTime = new List<float>();
    }

    public ushort SimulationObjectId
    {
        get;
        set;
    }

    public List<float> LocationX
    {
        get;
        set;
    }
    public List<float> LocationY
    {
        get;
        set;
    }
    public List<float> LocationZ
    {
        get;
        set;
    }
    public List<byte> OrderType
    {
        get;
        set;
    }
    public List<ushort> DestinationBuildingId
    {
        get;
        set;
    }
    public List<ushort> DestinationVehicleId
    {
        get;
        set;
    }
    public List<float> PauseTime
    {
        get;
        set;
    }

    public override NetworkMessageType MessageType
    {
        get { return NetworkMessageType.MultiOrders; }
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write(SimulationObjectId);
        // The count is sent as a single byte, so at most 255 orders fit. Every other list must
        // hold at least as many entries as LocationX, because the loop indexes all seven lists
        // with the same index.
        writer.Write((byte)LocationX.Count);
        for (int i = 0; i < LocationX.Count; ++i)
        {
            writer.Write(LocationX[i]);
            writer.Write(LocationY[i]);
            writer.Write(LocationZ[i]);
            writer.Write(OrderType[i]);
            writer.Write(DestinationBuildingId[i]);
            writer.Write(DestinationVehicleId[i]);
            writer.Write(PauseTime[i]);
        }
    }

    public override void Read(BinaryReader reader)
    {
        SimulationObjectId = reader.ReadUInt16();
        // This loop reads fields in exactly the order Write emits them, because the stream carries
        // no field tags.
        byte count = reader.ReadByte();
        for (int i = 0; i < count; ++i)
        {
            LocationX.Add(reader.ReadSingle());
            LocationY.Add(reader.ReadSingle());
            LocationZ.Add(reader.ReadSingle());
            OrderType.Add(reader.ReadByte());
            DestinationBuildingId.Add(reader.ReadUInt16());
            DestinationVehicleId.Add(reader.ReadUInt16());
            PauseTime.Add(reader.ReadSingle());
        }
    }
}
